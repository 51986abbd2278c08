namespace Vpn.Client.Services.Power
{
    /// <summary>
    /// Monitors system power modes and takes corresponding actions.
    /// </summary>
    public interface IPowerModeService
    {
        /// <summary>
        /// Starts the monitor the operation system resume event and reconnects the VPN from present VPN configuration.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Finishes the operation of resume event monitor.
        /// </summary>
        void Teardown();

        /// <summary>
        /// Whether the VPN is reconnected when the system resumes.
        /// </summary>
        bool ReconnectAfterResume { get; set; }
    }
}

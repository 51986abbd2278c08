namespace Vpn.Client.Services.FirstRun
{
    /// <summary>
    /// Flags about the first launch of the application.
    /// </summary>
    public interface IFirstRunService
    {
        /// <summary>
        /// Gets whether the application is running for the first time.
        /// </summary>
        bool FirstRun { get; }

        /// <summary>
        /// Gets whether the application is running for the first time after update.
        /// </summary>
        bool FirstRunAfterUpdate { get; }
    }
}

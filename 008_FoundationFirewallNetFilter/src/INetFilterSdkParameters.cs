namespace Foundation.Firewall.NetFilter
{
    /// <summary>
    /// Defines available Netfilter SDK parameters.
    /// </summary>
    public interface INetFilterSdkParameters
    {
        /// <summary>
        /// Gets the filter driver name.
        /// </summary>
        string DriverName { get; }

        /// <summary>
        /// Gets the filter driver handler thread count.
        /// </summary>
        uint HandlerThreads { get; }
    }
}

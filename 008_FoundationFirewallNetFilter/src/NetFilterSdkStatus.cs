namespace Foundation.Firewall.NetFilter
{
    /// <summary>
    /// Statuses returned by NetFilter SDK calls.
    /// </summary>
    public enum NetFilterSdkStatus
    {
        /// <summary>
        /// Zero is the only success value; every other value is a failure.
        /// </summary>
        Success = 0,
        Fail = 1,
        InvalidEndpointID = 2,
        NotInitialized = 3,
        IOError = 4,
    }
}

namespace Foundation.ExtProc.Hydra
{
    /// <summary>
    /// Explicit codes; DomainFail jumps to 20, so the values are not contiguous.
    /// </summary>
    public enum DomainError
    {
        /// <summary>
        /// Success
        /// </summary>
        DomainSuccess = 0,

        /// <summary>
        /// No addresses found
        /// </summary>
        DomainTimeout = 1,

        /// <summary>
        /// Cannot use given addr family
        /// </summary>
        DomainAddrFamily = 2,

        /// <summary>
        /// Out of memory
        /// </summary>
        DomainMemory = 3,

        /// <summary>
        /// Query had no data
        /// </summary>
        DomainNoData = 4,

        /// <summary>
        /// DNS operation canceled
        /// </summary>
        DomainCanceled = 5,

        /// <summary>
        /// Query had other error
        /// </summary>
        DomainFail = 20
    }
}

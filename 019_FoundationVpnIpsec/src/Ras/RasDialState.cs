namespace Foundation.Vpn.Ipsec.Ras
{
    /// <summary>
    /// The state a dial reports to its RasDialFunc2 callback (RASCONNSTATE); values the code does
    /// not name still pass through as numbers.
    /// </summary>
    internal enum RasDialState
    {
        /// <summary>
        /// The connection is up (RASCS_DONE).
        /// </summary>
        Connected = 0x2000,
    }
}

namespace RasVpnEntries
{
    /// <summary>
    /// Whether a RAS entry stores a pre-shared key, always in the Client slot; None stores no key.
    /// </summary>
    internal enum AuthenticationType
    {
        None,
        Client,
        PreSharedKey,
        Both
    }
}

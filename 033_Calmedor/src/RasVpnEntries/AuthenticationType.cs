namespace RasVpnEntries
{
    /// <summary>
    /// Which pre-shared key slot a RAS entry's key goes to; None stores no key.
    /// </summary>
    internal enum AuthenticationType
    {
        None,
        Client,
        PreSharedKey,
        Both
    }
}

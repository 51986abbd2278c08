namespace Foundation.UnifiedApi
{
    /// <summary>
    /// The outcome of linking this device to an account by e-mail.
    /// </summary>
    public enum DeviceLinkStatus
    {
        UnknownError,
        WaitingConfirmation,
        Confirmed,
        UnableToConfirm,
        UnableToLink,
        DeviceLimitReached
    }
}

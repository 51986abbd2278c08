namespace Foundation.Premium
{
    /// <summary>
    /// The user's current plan.
    /// </summary>
    public interface IUserStatus
    {
        bool IsPremium { get; }
    }
}

/*
 * Declares the login states of a session and the tiers a user account can have.
 */
namespace GardeRo.Helpers
{
    internal enum SessionState
    {
        LoggedIn,
        LoggingIn,
        LoggedOut
    }

    internal enum UserType
    {
        virgin,
        regular,
        free,
        plus,
        premium
    }
}

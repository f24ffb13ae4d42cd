/*
 * TryOffline comes first, so it is this enum's default value.
 */
namespace PribeVio.TESSALink.ViewModels.Login
{
    public enum LoginAttempt
    {
        TryOffline,
        TryOnline,
        Success,
        Fail,
        RetryPin,
        SuccessAndSaveProfile
    }
}

/*
 * None is the default; IApplicationManager.LoginType stores one of these values.
 */
namespace PribeVio.TESSALink.ViewModels.Login
{
    public enum LoginType
    {
        None,
        Online,
        OfflineAndSync,
        Offline
    }
}

namespace PribeVio.Ignite
{
    /// <summary>
    /// Per-user settings held by the authentication provider's user profile.
    /// </summary>
    public class UserSettings
    {
    }
}

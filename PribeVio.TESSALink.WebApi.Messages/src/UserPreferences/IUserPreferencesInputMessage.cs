using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.UserPreferences
{
    /// <summary>
    /// Request body of a user's preferences.
    /// </summary>
    public interface IUserPreferencesInputMessage : IUserPreferencesMessage, IInputMessage
    {
    }
}

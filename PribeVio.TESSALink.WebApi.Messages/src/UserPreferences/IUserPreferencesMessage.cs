using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.UserPreferences
{
    /// <summary>
    /// Fields of the user preferences message, shared by its input and output forms.
    /// </summary>
    public interface IUserPreferencesMessage : IMessage
    {
    }
}

using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.WebApi.Messages.UserPreferences
{
    /// <summary>
    /// Response shape of a user's preferences. It reads as IUserPreferences, so the domain factory
    /// can copy from it.
    /// </summary>
    public interface IUserPreferencesOutputMessage : IUserPreferencesMessage, IOutputMessage, IUserPreferences
    {
    }
}

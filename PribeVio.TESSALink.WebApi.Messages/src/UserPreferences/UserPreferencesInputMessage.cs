namespace PribeVio.TESSALink.WebApi.Messages.UserPreferences
{
    /// <summary>
    /// Request body of a user's preferences; it adds nothing to the shared fields.
    /// </summary>
    public class UserPreferencesInputMessage : UserPreferencesMessage<UserPreferencesInputMessage>, IUserPreferencesInputMessage
    {
    }
}

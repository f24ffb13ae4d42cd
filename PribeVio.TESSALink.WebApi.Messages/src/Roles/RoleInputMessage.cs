namespace PribeVio.TESSALink.WebApi.Messages.Roles
{
    /// <summary>
    /// Represents an input message for the role.
    /// </summary>
    public class RoleInputMessage : RoleMessage<RoleInputMessage>, IRoleInputMessage
    {
    }
}

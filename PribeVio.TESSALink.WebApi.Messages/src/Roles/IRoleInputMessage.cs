using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Roles
{
    /// <summary>
    /// Request body of the role.
    /// </summary>
    public interface IRoleInputMessage : IRoleMessage, IInputMessage
    {
    }
}

using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Roles
{
    /// <summary>
    /// Response shape of the role.
    /// </summary>
    public interface IRoleOutputMessage : IRoleMessage, IOutputMessage
    {
    }
}

using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Roles;

namespace PribeVio.TESSALink.WebApi.Messages.Roles
{
    /// <summary>
    /// Response shape of the role.
    /// </summary>
    public interface IRoleOutputMessage : IRoleMessage, IOutputMessage
    {
    }
}

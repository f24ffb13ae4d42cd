using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Roles
{
    /// <summary>
    /// Fields of the role message, shared by its input and output forms.
    /// </summary>
    public interface IRoleMessage : IMessage
    {
    }
}

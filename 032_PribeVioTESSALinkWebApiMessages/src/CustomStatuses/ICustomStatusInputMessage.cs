using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.CustomStatuses;

namespace PribeVio.TESSALink.WebApi.Messages.CustomStatuses
{
    /// <summary>
    /// Request body of the custom status.
    /// </summary>
    public interface ICustomStatusInputMessage : ICustomStatus, IInputMessage
    {
    }
}

using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.CustomStatuses
{
    /// <summary>
    /// Request body of the custom status.
    /// </summary>
    public interface ICustomStatusInputMessage : ICustomStatusMessage, IInputMessage
    {
    }
}

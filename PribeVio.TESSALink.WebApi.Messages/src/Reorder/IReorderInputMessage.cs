using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Reorder
{
    /// <summary>
    /// Request body of the reorder.
    /// </summary>
    public interface IReorderInputMessage : IReorderMessage, IInputMessage
    {
    }
}

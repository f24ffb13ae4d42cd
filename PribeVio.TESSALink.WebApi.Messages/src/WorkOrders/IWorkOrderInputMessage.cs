using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.WorkOrders
{
    /// <summary>
    /// Request body of a work order.
    /// </summary>
    public interface IWorkOrderInputMessage : IWorkOrderMessage, IInputMessage
    {
    }
}

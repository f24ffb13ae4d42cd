using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.WorkOrders
{
    /// <summary>
    /// Response shape of a work order.
    /// </summary>
    public interface IWorkOrderOutputMessage : IWorkOrderMessage, IOutputMessage
    {
    }
}

using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.WorkOrders;

namespace PribeVio.TESSALink.WebApi.Messages.WorkOrders
{
    /// <summary>
    /// Response shape of a work order.
    /// </summary>
    public interface IWorkOrderOutputMessage : IWorkOrderMessage, IOutputMessage
    {
        IdNameValueObject Customer { get; set; }
        IdNameValueObject Location { get; set; }
        WorkOrder ToWorkOrder();
    }
}

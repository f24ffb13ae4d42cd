using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.WorkOrders
{
    /// <summary>
    /// Fields of the work order message, shared by its input and output forms.
    /// </summary>
    public interface IWorkOrderMessage : IMessage
    {
    }
}

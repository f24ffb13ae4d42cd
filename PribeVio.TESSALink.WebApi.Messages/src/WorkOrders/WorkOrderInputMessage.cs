namespace PribeVio.TESSALink.WebApi.Messages.WorkOrders
{
    /// <summary>
    /// Request body of a work order; it adds nothing to the shared fields.
    /// </summary>
    public class WorkOrderInputMessage : WorkOrderMessage<WorkOrderInputMessage>, IWorkOrderInputMessage
    {
    }
}

/*
 * Carries a work order and its customer logo bytes as one object, and both properties stay
 * settable after construction.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.WorkOrders;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    public class WorkOrderDetailsViewMessage
    {
        public WorkOrderDetailsViewMessage(WorkOrder workOrder, byte[] customerLogo)
        {
            WorkOrder = workOrder;
            CustomerLogo = customerLogo;
        }

        public byte[] CustomerLogo { get; set; }
        public WorkOrder WorkOrder { get; set; }
    }
}

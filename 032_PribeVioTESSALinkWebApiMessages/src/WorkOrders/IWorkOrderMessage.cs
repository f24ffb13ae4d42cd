using PribeVio.Ignite.Messages;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.WorkOrders
{
    /// <summary>
    /// Fields of the work order message, shared by its input and output forms.
    /// </summary>
    public interface IWorkOrderMessage : IMessage
    {
        string CustomerId { get; set; }
        int Level { get; set; }
        string LocationId { get; set; }
        string Number { get; set; }
        DateTime? StartedOn { get; set; }
        string TenantId { get; set; }
        DateTime? UTCalibrationDate { get; set; }
        string UTScannerSerial { get; set; }
        string WorkOrderBandColor { get; set; }
    }
}

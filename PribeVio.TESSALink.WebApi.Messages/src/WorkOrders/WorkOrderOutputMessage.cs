using PribeVio.Ignite;
using PribeVio.TESSALink.Model.WorkOrders;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.WorkOrders
{
    /// <summary>
    /// Response shape of a work order, with its id and the customer and location names the
    /// service resolved.
    /// </summary>
    public class WorkOrderOutputMessage : WorkOrderMessage<WorkOrderOutputMessage>, IWorkOrderOutputMessage
    {
        [JsonProperty("customer")]
        public IdNameValueObject Customer { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        /// <summary>
        /// The customer and location pairs are set only when sent: their setters also write
        /// CustomerId and LocationId, so a null would clear the ids copied by CreateNew.
        /// </summary>
        public WorkOrder ToWorkOrder()
        {
            WorkOrder workOrder = WorkOrder.CreateNew(TenantId, CustomerId, LocationId, Number, Level, UTScannerSerial, UTCalibrationDate, StartedOn, WorkOrderBandColor);
            workOrder.Id = Id;

            if (Customer != null)
            {
                workOrder.Customer = Customer;
            }

            if (Location != null)
            {
                workOrder.Location = Location;
            }

            return workOrder;
        }
    }
}

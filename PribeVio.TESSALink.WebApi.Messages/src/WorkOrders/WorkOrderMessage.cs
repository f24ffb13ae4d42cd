using PribeVio.Ignite.Messages;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.WorkOrders
{
    /// <summary>
    /// Work order fields shared by input and output. Customer, location, number, level and band
    /// colour are required, as on the domain work order.
    /// </summary>
    public abstract class WorkOrderMessage<T> : Message<T>, IWorkOrderMessage
    {
        [Required]
        [JsonProperty("customerId")]
        public string CustomerId { get; set; }

        [Required]
        [JsonProperty("level")]
        public int Level { get; set; }

        [Required]
        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        [Required]
        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("startedOn")]
        public DateTime? StartedOn { get; set; }

        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("utCalibrationDate")]
        public DateTime? UTCalibrationDate { get; set; }

        [JsonProperty("utScannerSerial")]
        public string UTScannerSerial { get; set; }

        [Required]
        [JsonProperty("workOrderBandColor")]
        public string WorkOrderBandColor { get; set; }
    }
}

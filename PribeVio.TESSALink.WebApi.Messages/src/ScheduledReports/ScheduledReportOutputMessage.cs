using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledReports
{
    /// <summary>
    /// Represents an output message for the scheduled report.
    /// </summary>
    public class ScheduledReportOutputMessage : ScheduledReportMessage<ScheduledReportOutputMessage>, IScheduledReportOutputMessage
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the associated tenant unique ID.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }
}

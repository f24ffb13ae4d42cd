using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledExports
{
    /// <summary>
    /// Represents an output message for the scheduled export.
    /// </summary>
    public class ScheduledExportOutputMessage : ScheduledExportMessage<ScheduledExportOutputMessage>, IScheduledExportOutputMessage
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

using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Schedules
{
    /// <summary>
    /// Represents an output message for the schedule.
    /// </summary>
    public class ScheduleOutputMessage : ScheduleMessage<ScheduleOutputMessage>, IScheduleOutputMessage
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the tenant ID the schedule belongs to.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets the name of the tenant the schedule belongs to.
        /// </summary>
        [JsonProperty("tenantName")]
        public string TenantName { get; set; }
    }
}

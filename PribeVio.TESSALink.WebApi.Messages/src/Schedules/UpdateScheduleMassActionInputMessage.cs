using PribeVio.TESSALink.Model.Schedules;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Schedules
{
    /// <summary>
    /// Represents an input message to update with mass action.
    /// </summary>
    public class UpdateScheduleMassActionInputMessage
    {
        /// <summary>
        /// Gets or sets the collection of keys identifying specific <see cref="Schedule"/> to be affected by the operation.
        /// </summary>
        [JsonProperty("keys")]
        public ScheduleKey[] Keys { get; set; }

        /// <summary>
        /// Gets or sets the collection of updatable fields.
        /// </summary>
        [JsonProperty("schedule")]
        public MassActionSchedule Schedule { get; set; }
    }
}

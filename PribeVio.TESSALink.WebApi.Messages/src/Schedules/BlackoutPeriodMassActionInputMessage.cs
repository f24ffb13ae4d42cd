using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Schedules;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Schedules
{
    /// <summary>
    /// Represents an input message fo add blackout period for mass action schedules.
    /// </summary>
    public class BlackoutPeriodMassActionInputMessage
    {
        /// <summary>
        /// Gets or sets the collection of blackout periods to be added.
        /// </summary>
        [JsonProperty("blackoutPeriods")]
        public BlackoutPeriod[] BlackoutPeriods { get; set; }

        /// <summary>
        /// Gets or sets the collection of keys identifying specific schedules to be affected by the addition of blackout periods.
        /// </summary>
        [JsonProperty("keys")]
        public ScheduleKey[] Keys { get; set; }
    }
}

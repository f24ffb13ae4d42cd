/*
 * Records one start/stop run of a hose string and who started and stopped it; a null StopTime
 * marks the run as still open, which HoseString reads as running.
 */
using System;
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.HoseStrings
{
    public class HoseStringOperation: ValueObject
    {
        #region Computed Properties

        [JsonProperty("startedBy")]
        public string StartedBy { get; set; }

        [JsonProperty("startTime")]
        public DateTime StartTime { get; set; }

        [JsonProperty("stoppedBy")]
        public string StoppedBy { get; set; }

        [JsonProperty("stopTime")]
        public DateTime? StopTime { get; set; }
            
        #endregion

    }
}

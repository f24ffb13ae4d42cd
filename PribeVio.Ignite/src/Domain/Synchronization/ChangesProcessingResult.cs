/*
 * Models the status document of a changes-processing run. It holds the instance id, name, runtime
 * status, timestamps and input, plus either the processed changes or an error text.
 */
using PribeVio.Ignite.Domain.Synchronization.Converters;
using Newtonsoft.Json;
using System;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// Reading goes through the custom converter, which moves the raw output field into
    /// processingResult or error, depending on runtimeStatus, before populating this type.
    /// </summary>
    [JsonConverter(typeof(ChangesProcessingResultOutputConverter<ChangesProcessingResult>))]
    public class ChangesProcessingResult
    {
        [JsonProperty("createdTime")]
        public DateTime? CreatedTime { get; set; }

        [JsonProperty("customStatus")]
        public string CustomStatus { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("input")]
        public object Input { get; set; }

        [JsonProperty("instanceId")]
        public string InstanceId { get; set; }

        [JsonProperty("lastUpdatedTime")]
        public DateTime? LastUpdatedTime { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("processingResult")]
        public ChangesProcessingResultOutput ProcessingResult { get; set; }

        [JsonProperty("runtimeStatus")]
        public string RunTimeStatus { get; set; }
    }
}

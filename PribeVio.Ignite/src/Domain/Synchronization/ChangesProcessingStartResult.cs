/*
 * Holds the identifier of a started changes-processing run. It also holds the URIs for querying
 * its status, sending it events, restarting or terminating it, and purging its history.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.Domain.Synchronization
{
    public class ChangesProcessingStartResult
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("purgeHistoryDeleteUri")]
        public string PurgeHistoryDeleteUri { get; set; }

        [JsonProperty("restartPostUri")]
        public string RestartPostUri { get; set; }

        [JsonProperty("sendEventPostUri")]
        public string SendEventPostUri { get; set; }

        [JsonProperty("statusQueryGetUri")]
        public string StatusQueryGetUri { get; set; }

        [JsonProperty("terminatePostUri")]
        public string TerminatePostUri { get; set; }
    }
}

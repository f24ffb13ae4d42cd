/*
 * Holds three API URL settings, which Json.NET fills from the camel-case JSON keys named on each
 * property when the options are deserialized.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels
{
    public class ClientAppOptions
    {
        [JsonProperty("completedOpsReportApiURL")]
        public string CompletedOpsReportApiURL { get; set; }
        [JsonProperty("ironCertReportApiURL")]
        public string IronCertReportApiURL { get; set; }
        [JsonProperty("getLatestCertApiURL")]
        public string GetLatestCertApiURL { get; set; }

    }
}

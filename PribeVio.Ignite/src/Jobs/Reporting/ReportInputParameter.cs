/*
 * Shared base for report job inputs. It holds the requested output format and an integer time zone
 * offset, serialized as outputFormat and timeZoneOffset.
 */
using PribeVio.Ignite.Resources;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Jobs.Reporting
{
    public abstract class ReportInputParameter : IReportInputParameter
    {
        [JsonProperty("outputFormat")]
        public ReportOutputFormat OutputFormat { get; set; }

        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }
    }
}

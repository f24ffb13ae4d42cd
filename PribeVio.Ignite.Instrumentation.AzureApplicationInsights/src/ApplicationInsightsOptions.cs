/*
 * Holds the settings bound from configuration that supply the Application Insights key and turn
 * tracking on or off.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.Instrumentation.AzureApplicationInsights
{
    public class ApplicationInsightsOptions
    {
        [JsonProperty("instrumentationKey")]
        public string InstrumentationKey { get; set; }

        [JsonProperty("isEnabled")]
        public bool IsEnabled { get; set; }
    }
}

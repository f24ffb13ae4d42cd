/*
 * Holds a report code and tutorial link, serialized under camel-case JSON names.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite
{
    public class ReportOptions
    { 
        [JsonProperty("reportCode")]
        public string ReportCode { get; set; }

        [JsonProperty("tutorialLink")]
        public string TutorialLink { get; set; }
    }
}

using PribeVio.Ignite.Messages;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Workflows
{
    /// <summary>
    /// Asks for the in-progress workflow of a template and schedule on one asset, to be created
    /// when there is none.
    /// </summary>
    public class CreateScheduleWorkflowInputMessage : IInputMessage
    {
        [JsonProperty("assetId")]
        public string AssetId { get; set; }

        [JsonProperty("scheduleId")]
        public string ScheduleId { get; set; }

        [JsonProperty("templateId")]
        public string TemplateId { get; set; }
    }
}

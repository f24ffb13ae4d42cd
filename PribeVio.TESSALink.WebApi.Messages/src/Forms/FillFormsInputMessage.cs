/*
 * JSON input for filling forms: asset ids, an asset schedule, one form and an array of forms, a
 * status, a form template id, workflow ids and a workflow template id. No member is validated, so
 * each may be null. The single Form and the Forms array are separate keys, and both can be sent.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    public class FillFormsInputMessage : IInputMessage
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }
        [JsonProperty("assetSchedule")]
        public AssetSchedule AssetSchedule { get; set; }
        [JsonProperty("form")]
        public FormInputMessage Form { get; set; }
        [JsonProperty("forms")]
        public FormInputMessage[] Forms { get; set; }
        [JsonProperty("formStatus")]
        public FormStatus FormStatus { get; set; }        
        [JsonProperty("formTemplateId")]
        public string FormTemplateId { get; set; }
        [JsonProperty("workflowIds")]
        public string[] WorkflowIds { get; set; }
        [JsonProperty("workflowTemplateId")]
        public string WorkflowTemplateId { get; set; }
    }
}

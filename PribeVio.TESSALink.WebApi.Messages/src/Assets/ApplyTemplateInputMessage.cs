/*
 * Input naming the assets by id and the one template id to apply to them.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    public class ApplyTemplateInputMessage : Ignite.Messages.IInputMessage
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }

        [JsonProperty("templateId")]
        public string TemplateId { get; set; }
    }
}

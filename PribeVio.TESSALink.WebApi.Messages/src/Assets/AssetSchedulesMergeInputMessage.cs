/*
 * Carries three id strings, for an asset, an asset template and a customer, with no validation
 * attributes. The customer key is "CustomerId" with a capital C, unlike the camel-case keys used
 * elsewhere.
 */
using PribeVio.Ignite.Messages;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    public class AssetSchedulesMergeInputMessage : IInputMessage
    {
        [JsonProperty("assetId")]       
        public string AssetId { get; set; }

        [JsonProperty("assetTemplateId")]
        public string AssetTemplateId { get; set; }

        [JsonProperty("CustomerId")]
        public string CustomerId { get; set; }
    }
}

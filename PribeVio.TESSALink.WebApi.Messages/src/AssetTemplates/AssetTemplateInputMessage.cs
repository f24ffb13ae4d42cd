/*
 * Adds a manufacturerId JSON field to the members inherited from AssetTemplateMessage, passing
 * itself as the generic argument.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetTemplates;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    public class AssetTemplateInputMessage : AssetTemplateMessage<AssetTemplateInputMessage>, IAssetTemplateInputMessage
    {
        [JsonProperty("manufacturerId")]
        public string ManufacturerId { get; set; }
    }
}

/*
 * Pairs a list of asset template ids with one set of basic template properties, which are read
 * from the JSON key "assetTemplate".
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AssetTemplates;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    public class EditAssetTemplatePropertiesInputMessage
    {
        [JsonProperty("assetTemplateIds")]
        public string[] AssetTemplateIds { get; set; }

        [JsonProperty("assetTemplate")]
        public BasicAssetTemplateProperties basicAssetTemplateProperties { get; set; }
    }
}

/*
 * Carries a list of asset template ids together with the attachments to apply to them. Neither
 * array has validation attributes, so either one may arrive null.
 */
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetTemplates;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    public class ApplyAssetTemplateAttachmentsInputMessage: IInputMessage
    {
        [JsonProperty("assetTemplateIds")]
        public string[] AssetTemplateIds { get; set; }
        [JsonProperty("attachments")]
        public Attachment[] Attachments { get; set; }
    }
}

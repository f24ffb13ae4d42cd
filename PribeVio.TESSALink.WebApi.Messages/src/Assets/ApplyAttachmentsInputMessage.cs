/*
 * Input that pairs a set of asset ids with the attachments given for them.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    public class ApplyAttachmentsInputMessage : Ignite.Messages.IInputMessage
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }

        [JsonProperty("attachments")]
        public Attachment[] Attachments { get; set; }

    }
}

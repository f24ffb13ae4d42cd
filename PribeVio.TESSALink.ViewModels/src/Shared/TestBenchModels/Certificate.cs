/*
 * Bundles a certificate PDF, its file name and any extra attachments with the id of the asset it
 * belongs to, for JSON exchange.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class Certificate
    {
        [JsonProperty("assetId")]
        public string AssetId { get; set; }
        [JsonProperty("attachments")]
        public Attachment[] Attachments { get; set; }
        [JsonProperty("fileName")]
        public string FileName { get; set; }
        [JsonProperty("pdf")]
        public byte[] Pdf { get; set; }
    }
}

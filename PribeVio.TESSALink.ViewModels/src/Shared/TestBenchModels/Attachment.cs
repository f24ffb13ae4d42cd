/*
 * Holds one named file's raw bytes for JSON transfer within a certificate.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class Attachment
    {
        [JsonProperty("file")]
        public byte[] File { get; set; }
        [JsonProperty("fileName")]
        public string FileName { get; set; }
    }
}

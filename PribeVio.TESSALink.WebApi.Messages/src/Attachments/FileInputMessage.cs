/*
 * Holds a file either as a Base64Image string or as raw Contents bytes; Newtonsoft carries byte
 * arrays as base64 text, so both travel as strings.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Attachments
{
    public class FileInputMessage
    {
        [JsonProperty("base64Image")]
        public string Base64Image { get; set; }
        [JsonProperty("contents")]
        public byte[] Contents { get; set; }
        [JsonProperty("internalName")]
        public string InternalName { get; set; }
    }
}

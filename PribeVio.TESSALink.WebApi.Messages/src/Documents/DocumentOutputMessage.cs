/*
 * Document as sent to clients: the shared document fields plus its id.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Documents;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Documents
{
    public class DocumentOutputMessage : DocumentMessage<DocumentOutputMessage>, IDocumentOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}

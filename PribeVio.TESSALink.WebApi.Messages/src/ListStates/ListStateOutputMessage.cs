/*
 * Output form of a list state, adding only its id.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.ListStates
{
    public class ListStateOutputMessage : ListStateMessage<ListStateOutputMessage>, IListStateOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}

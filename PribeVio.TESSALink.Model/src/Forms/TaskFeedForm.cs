/*
 * One task-feed entry: a count, a date kept as plain text, and an optional FormStatus.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Forms
{
    public class TaskFeedForm : ValueObject
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("status")]
        public FormStatus? Status { get; set; }
    }
}

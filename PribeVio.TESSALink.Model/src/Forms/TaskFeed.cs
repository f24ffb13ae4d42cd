/*
 * Serializable container of four arrays of TaskFeedForm entries, each written under its own JSON
 * name; nothing here fills or checks them.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Forms
{
    public class TaskFeed : ValueObject
    {
        [JsonProperty("completedForms")]
        public TaskFeedForm[] CompletedForms { get; set; }

        [JsonProperty("failForms")]
        public TaskFeedForm[] FailForms { get; set; }

        [JsonProperty("forms")]
        public TaskFeedForm[] Forms { get; set; }

        [JsonProperty("passForms")]
        public TaskFeedForm[] PassForms { get; set; }
    }
}

/*
 * Output form of a job task that adds id, location, counts and tenant, and converts itself to a
 * MyJobTask. ToJobTask copies the output-only fields onto the model and guarantees a non-null
 * Assets array.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Jobs;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    /// <summary>
    /// Output form of a job task with id, location, asset and form counts and tenant.
    /// </summary>
    public class MyJobTaskOutputMessage : MyJobTaskMessage<MyJobTaskOutputMessage>, IMyJobTaskOutputMessage
    {
        [JsonProperty("assetCount")]
        public int AssetCount { get; set; }

        [JsonProperty("formCount")]
        public int FormCount { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// CreateNew builds the task from the tenant id and this message; the lines after it add
        /// the values that exist only on the output form.
        /// </summary>
        public MyJobTask ToJobTask()
        {
            MyJobTask task = MyJobTask.CreateNew(TenantId, this);
            task.Location = Location;
            task.Id = Id;
            task.AssetCount = AssetCount;
            task.FormCount = FormCount;
            // Checks the built task rather than this message, so whatever CreateNew left there is
            // kept. Only a null becomes an empty array, letting callers iterate without a null
            // check.
            if (task.Assets == null)
                task.Assets = new MyJobTaskAsset[0];

            return task;
        }
    }
}

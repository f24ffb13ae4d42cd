/*
 * Output form of a job that adds the id, customer, task counts and tenant, and turns itself into a
 * MyJob model.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Jobs;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    public class MyJobOutputMessage : MyJobMessage<MyJobOutputMessage>, IMyJobOutputMessage
    {
        /// <summary>
        /// Hides the inherited, JSON-ignored Customer, so the customer is written out as "customer"
        /// here.
        /// </summary>
        [JsonProperty("customer")]
        public IdNameValueObject Customer { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("taskCount")]
        public int TaskCount { get; set; }

        [JsonProperty("hasPendingTasks")]
        public bool HasPendingTasks { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        public MyJob ToJob()
        {
            // CreateNew reads this message; the lines after it copy the fields that exist only on
            // the output form. Customer here is this class's property, not the hidden base one.
            MyJob job = MyJob.CreateNew(TenantId, this);
            job.Customer = Customer;
            job.Id = Id;
            job.TaskCount = TaskCount;
            job.HasPendingTasks = HasPendingTasks;
            return job;
        }
    }
}

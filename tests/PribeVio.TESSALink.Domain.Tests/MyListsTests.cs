/*
 * Works on jobs and tasks through the job domain service over the host's store. A helper seeds a
 * customer tenant, one job for that customer and one task on that job. One test reads a task back
 * and checks its assets and counts. The other runs the job's and task's revisions through a
 * selective sync filter to see which owner's devices keep them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Tenants;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    /// <summary>
    /// My lists offline: jobs and tasks over the local database, and what their changes carry for the
    /// next synchronization.
    /// </summary>
    public class MyListsTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private IJobDomainService Jobs => _host.Service<IJobDomainService>();

        /// <summary>
        /// Seeds basics, adds a customer tenant under the given id, and creates a job for that
        /// customer and a task with one assignee. Both are returned as the service gave them back.
        /// </summary>
        private async Task<(MyJob Job, MyJobTask Task)> JobOfCustomerWithATask(string customerId)
        {
            await Seed.Basics(_host);
            var customer = Tenant.CreateNew("Delta Drilling");
            // The id is set so that the job's customer and the sync filter can refer to a known
            // value.
            customer.Id = customerId;
            await _host.SyncedBefore(customerId);
            await _host.Repository<Tenant>().Add(customerId, customer);
            var job = MyJob.CreateNew(_host.TenantId);
            job.Name = "Pump overhaul";
            job.Number = "J-100";
            job.Color = "#FF0000FF";
            job.SetCustomer(customerId, "Delta Drilling");
            // The job is replaced with the service's result, so the task is created under the
            // stored job's id.
            job = (MyJob)await Jobs.CreateNew(_host.TenantId, job);
            var task = MyJobTask.CreateNew(_host.TenantId, job.Id);
            task.Title = "Inspect hoses";
            task.AssignedTo = new[] { IdNameValueObject.CreateNew("user::ivy", "Ivy Inspector") };
            return (job, (MyJobTask)await Jobs.CreateNewTask(_host.TenantId, job.Id, task));
        }

        /// <summary>
        /// A task's register after reopening: the task read back names its assets with their
        /// numbers and counts them.
        /// </summary>
        [Fact]
        public async Task A_task_read_back_holds_its_assets_with_their_numbers_and_counts_them()
        {
            var (job, task) = await JobOfCustomerWithATask("tenant::c1");
            // One asset is added by chip id and one by barcode; both must come back, in this
            // order, and be counted.
            task.AddAssetsByChipId(await Seed.Asset(_host, "H-1"));
            task.AddAssetsByBarcode(await Seed.Asset(_host, "H-2"));
            await Jobs.UpdateTask(_host.TenantId, job.Id, task.Id, task, false);

            // The task is read fresh from its job rather than taken from the local copy.
            var read = (MyJobTask)Assert.Single(await Jobs.GetTasksByJobId(_host.TenantId, job.Id));

            Assert.Equal(new[] { "H-1", "H-2" }, read.Assets.Select(x => x.Asset.Number));
            Assert.Equal(2, read.AssetCount);
            // No forms were attached, so the form count stays zero.
            Assert.Equal(0, read.FormCount);
        }

        /// <summary>
        /// A job and its tasks travel with the job's customer as owner: a pull that chose that
        /// customer keeps them, one that chose another owner leaves them out.
        /// </summary>
        [Fact]
        public async Task A_job_and_its_task_reach_the_devices_that_chose_the_jobs_customer_only()
        {
            var (job, task) = await JobOfCustomerWithATask("tenant::c1");
            // Cast to the client synchronization service so that ClientDiff can be called.
            var client = (ClientSynchronizationDomainService)_host.Get<PribeVio.Ignite.Domain.Synchronization.ISynchronizationDomainService>();
            // Only the job's and the task's revisions are kept; revisions from the seeded basics
            // are left out.
            var revisions = (await client.ClientDiff(_host.TenantId)).SelectMany(x => x.DocumentRevisions)
                .Where(x => x.DocumentId == job.Id || x.DocumentId == task.Id).ToList();

            // With the job's customer chosen, both documents pass in the order job then task; with
            // any other owner, neither passes.
            Assert.Equal(new[] { job.Id, task.Id }, Pulled(revisions, "tenant::c1"));
            Assert.Empty(Pulled(revisions, "tenant::other"));
        }

        /// <summary>
        /// Builds a change from a copy of the revisions and filters it, with metadata documents
        /// included, on a single ownerId value. It returns the remaining document ids without
        /// duplicates, in the order the change holds them. Distinct is needed because one document
        /// can carry several revisions.
        /// </summary>
        private string[] Pulled(List<DocumentVersion> revisions, string ownerId)
        {
            var change = Change.CreateNew(_host.TenantId, revisions.ToList());
            var options = new SelectiveSynchronizationOptions { IncludeMetadataDocuments = true };
            options.TextFieldFilters.Add(new SelectiveSynchronizationParameter("ownerId", new List<object> { ownerId }));
            change.Filter(options);
            return change.DocumentRevisions.Select(x => x.DocumentId).Distinct().ToArray();
        }
    }
}

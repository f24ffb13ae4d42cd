/*
 * Tests jobs and their tasks, work order removal, and the per-owner task summary built from asset
 * schedules. Most tests start from `Seed.Basics`, which provides the tenant "Acme Rigs" and the
 * yard location. `NewJob` creates jobs through the job domain service. The summary tests give
 * seeded assets monthly or 30-day schedules with start dates set relative to now, so the due
 * status of each asset follows from the date arithmetic.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.WorkOrders;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class JobTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private IJobDomainService Jobs => _host.Service<IJobDomainService>();

        /// <summary>
        /// `GetByUser` and `CountByUser` look jobs up by this user's id.
        /// </summary>
        private static readonly IdNameValueObject Ivy = IdNameValueObject.CreateNew("user::ivy", "Ivy Inspector");

        /// <summary>
        /// Builds a job for the host's tenant and creates it through the service. The service's
        /// result is returned, not the local object, so tests see what the service stored.
        /// </summary>
        private async Task<MyJob> NewJob(string number)
        {
            var job = MyJob.CreateNew(_host.TenantId);
            job.Name = "Rig 7 recertification";
            job.Number = number;
            job.Color = "#FF0000";
            // The later check that `listed.Customer.Name` is "Acme Rigs" relies on this customer
            // name.
            job.SetCustomer(_host.TenantId, "Acme Rigs");
            return (MyJob)await Jobs.CreateNew(_host.TenantId, job);
        }

        /// <summary>
        /// My lists: a new job gets its default task assigned to me, an asset is added to the task's
        /// register, the list shows the job with one pending task until the task is completed, and
        /// deleting the job takes its tasks with it.
        /// </summary>
        [Fact]
        public async Task JobWithAnAssignedTaskIsListedForItsUserUntilCompletedAndRemovedWithItsTasks()
        {
            await Seed.Basics(_host);
            var asset = await Seed.Asset(_host, "H-1");
            var job = await NewJob("J-7");

            var draft = MyJobTask.CreateNew(_host.TenantId, job.Id);
            draft.Title = "New Task";
            // Assigning the task to `Ivy` is what makes the job appear in `GetByUser(Ivy.Id)`.
            draft.AssignedTo = new[] { Ivy };
            // Matches the location seeded by `Basics`, which the stored task resolves to the name
            // "Yard".
            draft.LocationId = "location::yard";
            var task = (MyJobTask)await Jobs.CreateNewTask(_host.TenantId, job.Id, draft);
            // The asset is added to the task after it has been created and only reaches storage
            // through the `UpdateTask` call below.
            task.AddAssets(asset);
            await Jobs.UpdateTask(_host.TenantId, job.Id, task.Id, task);

            var listed = (MyJob)Assert.Single(await Jobs.GetByUser(_host.TenantId, Ivy.Id));
            Assert.Equal(job.Id, listed.Id);
            Assert.Equal("Acme Rigs", listed.Customer.Name);
            Assert.Equal(1, listed.TaskCount);
            Assert.True(listed.HasPendingTasks);
            var stored = (MyJobTask)Assert.Single(await Jobs.GetTasksByJobId(_host.TenantId, job.Id));
            Assert.Equal("Yard", stored.Location.Name);
            Assert.Equal(asset.Id, Assert.Single(stored.Assets).AssetId);
            Assert.Equal(1, await Jobs.CountByUser(_host.TenantId, Ivy.Id));

            // Completing the only task and saving it is what turns `HasPendingTasks` false on the
            // re-read job.
            stored.Complete("Ivy Inspector");
            await Jobs.UpdateTask(_host.TenantId, job.Id, stored.Id, stored, false);
            Assert.False(((MyJob)await Jobs.GetById(_host.TenantId, job.Id)).HasPendingTasks);

            // Removing the job must also remove its task, which is why the task repository is
            // checked for emptiness below.
            await Jobs.RemoveById(_host.TenantId, job.Id);

            Assert.Empty(await Jobs.GetByUser(_host.TenantId, Ivy.Id));
            Assert.Empty(await _host.Repository<MyJobTask>().GetAll(_host.TenantId));
        }

        /// <summary>
        /// A work order whose location is no longer on the device can still be removed; removing
        /// it again reports it as not found.
        /// </summary>
        [Fact]
        public async Task WorkOrderAtAMissingLocationIsRemovedAndThenReportedNotFound()
        {
            await Seed.Basics(_host);
            // `Basics` seeds only "location::yard", so "location::dock" points to a location that
            // does not exist. The work order is written straight to the repository so that no
            // service checks the location.
            var workOrder = WorkOrder.CreateNew(_host.TenantId, _host.TenantId, "location::dock", "WO-5", 1, null, null, null, null);
            await _host.Repository<WorkOrder>().Add(_host.TenantId, workOrder);
            var workOrders = _host.Service<IWorkOrderDomainService>();

            await workOrders.RemoveById(_host.TenantId, workOrder.Id);

            Assert.Empty(await _host.Repository<WorkOrder>().GetAll(_host.TenantId));
            // A second removal of the same id throws `TESSALinkNotFoundException` rather than
            // doing nothing.
            await Assert.ThrowsAsync<TESSALinkNotFoundException>(() => workOrders.RemoveById(_host.TenantId, workOrder.Id));
        }

        /// <summary>
        /// The tasks screen: scheduled assets grouped by owner, each counted once by its worst due
        /// status.
        /// </summary>
        [Fact]
        public async Task OwnerTasksCountEachScheduledAssetOnceByItsWorstDueStatus()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            // Monthly schedule. T-1 started five months ago and was never completed, so it is
            // overdue. T-2 started two days ago and was completed yesterday, so it is current. T-3
            // has no schedule and is left out, so the summary holds 2 asset ids.
            var monthly = new Interval { Type = IntervalType.Month, Unit = 1 };
            await Seed.Asset(_host, "T-1", new AssetSchedule { TemplateId = template.Id, TenantId = _host.TenantId, Frequency = monthly, StartDate = DateTime.UtcNow.AddMonths(-5) });
            await Seed.Asset(_host, "T-2", new AssetSchedule { TemplateId = template.Id, TenantId = _host.TenantId, Frequency = monthly, StartDate = DateTime.UtcNow.AddDays(-2), LastCompletedDate = DateTime.UtcNow.AddDays(-1) });
            await Seed.Asset(_host, "T-3");

            // All seeded assets are owned by the host's tenant, so they fall into one group, named
            // after the tenant ("Acme Rigs").
            var task = Assert.Single(await _host.Service<ITaskDomainService>().GetTasksByOwner(_host.TenantId));

            Assert.Equal("Acme Rigs", task.Owner.Name);
            Assert.Equal(1, task.AssetsOverDueCount);
            Assert.Equal(0, task.AssetsDueCount);
            Assert.Equal(1, task.AssetsCurrentCount);
            Assert.Equal(2, task.AssetIds.Length);
        }

        /// <summary>
        /// The tasks screen's next due date: with two assets coming due in 2 and in 9 days, it is
        /// the nearer one.
        /// </summary>
        [Fact]
        public async Task OwnerTaskNextDueDateIsTheNearestDueSchedule()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            // Each asset is due 30 days after its start and counts as due 14 days (two weeks)
            // before that. T-1 started 21 days ago, so it is due in 9 days. T-2 started 28 days
            // ago, so it is due in 2 days. Both are inside the warning window, which gives a due
            // count of 2 and a next due date 2 days ahead.
            var every30Days = new Interval { Type = IntervalType.Day, Unit = 30 };
            var twoWeeks = new Interval { Type = IntervalType.Week, Unit = 2 };
            await Seed.Asset(_host, "T-1", new AssetSchedule { TemplateId = template.Id, TenantId = _host.TenantId, Frequency = every30Days, Warning = twoWeeks, StartDate = DateTime.UtcNow.AddDays(-21) });
            await Seed.Asset(_host, "T-2", new AssetSchedule { TemplateId = template.Id, TenantId = _host.TenantId, Frequency = every30Days, Warning = twoWeeks, StartDate = DateTime.UtcNow.AddDays(-28) });

            var task = Assert.Single(await _host.Service<ITaskDomainService>().GetTasksByOwner(_host.TenantId));

            Assert.Equal(2, task.AssetsDueCount);
            // The value is compared as a UTC calendar date, so the time of day at which the test
            // runs does not matter.
            Assert.Equal(DateTime.UtcNow.AddDays(2).Date, task.NextDueDate.Value.ToUniversalTime().Date);
        }
    }
}

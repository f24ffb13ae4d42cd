/*
 * Checks job and location model behaviour without any services. The first test builds a pending
 * job with one task that holds one asset and marks the asset inspected through the task. It then
 * completes the job and serializes it with Json.NET to see which properties are written. The
 * second test builds the location picker tree from a flat collection in which one location points
 * at a parent that is not in the list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Locations;
using Xunit;

namespace PribeVio.TESSALink.Model.Tests
{
    /// <summary>
    /// Jobs and their tasks, and the location picker.
    /// </summary>
    public class JobAndLocationTests
    {
        /// <summary>
        /// A fixed acting user for SetTaskAssetStatus: it holds no scopes, HasScope returns false
        /// for every scope, and it is neither admin nor a government user.
        /// </summary>
        private sealed class Inspector : ICurrentUser
        {
            public string AuthenticationProviderId => "auth0|ann";
            public string AccessToken { get; set; }
            public string Email => "ann@example.com";
            public bool IsGovUser => false;
            public bool IsAdmin => false;
            public string Name => "Ann Lee";
            public string[] Scopes => new string[0];
            public string TenantId => "tenant::1";
            public bool HasScope(string scope) => false;
        }

        [Fact]
        public void The_first_inspected_asset_starts_the_pending_job_once_and_closing_the_job_records_who_and_when()
        {
            var job = MyJob.CreateNew("tenant::1");
            job.Id = "myJob::1";
            Assert.Equal(MyJobStatus.Pending, job.Status);

            var asset = WorkflowTests.NewAsset();
            var task = MyJobTask.CreateNew("tenant::1", job.Id);
            task.AddAssets(asset);
            job.AddTask(task);
            Assert.Same(task, job.Tasks.Single());

            // The first inspection returns true and moves the job from pending to started; setting
            // the same status a second time returns false.
            Assert.True(task.SetTaskAssetStatus(new Inspector(), job, MyJobTaskAssetStatus.Inspected, asset.Id));
            Assert.Equal(MyJobStatus.Started, job.Status);
            Assert.False(task.SetTaskAssetStatus(new Inspector(), job, MyJobTaskAssetStatus.Inspected, asset.Id));
            // After its asset is inspected, the task is still counted and the job still reports
            // pending tasks.
            Assert.Equal(1, job.TaskCount);
            Assert.True(job.HasPendingTasks);

            // Complete takes the name recorded as CompletedBy and sets the completed date on its
            // own.
            job.Complete("Ann Lee");
            Assert.Equal(MyJobStatus.Completed, job.Status);
            Assert.Equal("Ann Lee", job.CompletedBy);
            Assert.NotNull(job.CompletedDate);

            // The task-count fields are worked out on read, never stored.
            var json = JObject.Parse(JsonConvert.SerializeObject(job));
            // The keys are camel-case, as "status" shows, so a written task count would appear
            // under "taskCount"; its absence shows it is not serialized.
            Assert.Null(json["taskCount"]);
            Assert.Equal("Completed", (string)json["status"]);
        }

        [Fact]
        public void The_location_picker_nests_locations_under_their_parents_and_keeps_orphans_as_roots()
        {
            ILocation Make(string id, string name, string parentId)
            {
                var location = Location.CreateNew("tenant::1", name, parentId);
                location.Id = id;
                return location;
            }

            // Input order is kept: roots and children appear in the order listed, so Yard comes
            // before Bay 4 and Rack A comes before Gate.
            var tree = LocationNode.BuildTreeNodes(new ObservableCollection<ILocation>
            {
                Make("location::yard", "Yard", null),
                Make("location::rack", "Rack A", "location::yard"),
                Make("location::shelf", "Shelf 1", "location::rack"),
                Make("location::bay", "Bay 4", "location::not-loaded"),
                Make("location::gate", "Gate", "location::yard")
            });

            // Bay 4's parent id matches no location in the collection, so it becomes a second root
            // instead of being dropped.
            Assert.Equal(new[] { "Yard", "Bay 4" }, tree.Select(n => n.Name));
            Assert.Equal(new[] { "Rack A", "Gate" }, tree[0].SubItems.Select(n => n.Name));
            Assert.Equal("Shelf 1", tree[0].SubItems[0].SubItems.Single().Name);
            Assert.Empty(tree[1].SubItems);
        }
    }
}

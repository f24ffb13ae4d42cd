using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Licenses;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.Users;
using Xunit;

namespace PribeVio.TESSALink.Model.Tests
{
    /// <summary>
    /// Jobs and their tasks, licences, frac log pallets and the location picker.
    /// </summary>
    public class JobLicensePalletLocationTests
    {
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

            Assert.True(task.SetTaskAssetStatus(new Inspector(), job, MyJobTaskAssetStatus.Inspected, asset.Id));
            Assert.Equal(MyJobStatus.Started, job.Status);
            Assert.False(task.SetTaskAssetStatus(new Inspector(), job, MyJobTaskAssetStatus.Inspected, asset.Id));
            Assert.Equal(1, job.TaskCount);
            Assert.True(job.HasPendingTasks);

            job.Complete("Ann Lee");
            Assert.Equal(MyJobStatus.Completed, job.Status);
            Assert.Equal("Ann Lee", job.CompletedBy);
            Assert.NotNull(job.CompletedDate);

            // The task-count fields are worked out on read, never stored.
            var json = JObject.Parse(JsonConvert.SerializeObject(job));
            Assert.Null(json["taskCount"]);
            Assert.Equal("Completed", (string)json["status"]);
        }

        [Fact]
        public void A_licence_keeps_its_key_to_registration_and_revoking_frees_it_for_another_user()
        {
            var user = User.CreateNew("tenant::1", new StoredUser());
            user.Id = "user::1";

            var license = License.CreateNew("tenant::1", user, "add-on:safety", "key-1", "device-1", DateTime.UtcNow, new LicenseHistoryItem[0]);
            Assert.Equal("user::1", license.UserId);
            Assert.Equal("key-1", license.LicenseKey);

            // An edit or a copy never carries a key or a phone-home time in.
            var edited = License.CreateNew("tenant::1", license);
            Assert.Null(edited.LicenseKey);
            Assert.Null(edited.LastPhoneHome);
            edited.SetLicenseKey("forged");
            license.Update(edited);
            Assert.Equal("key-1", license.LicenseKey);

            license.RevokeUser().SetHardwareId(null);
            Assert.Null(license.UserId);
            Assert.Null(license.HardwareId);
        }

        private sealed class StoredUser : IUser
        {
            public string[] AddOnPermissions => new[] { "add-on:safety" };
            public System.Collections.Generic.Dictionary<string, string[]> AllPermissions => null;
            public string AuthenticationProviderUserId => "auth0|ann";
            public string Description { get; set; }
            public string Email { get; set; } = "ann@example.com";
            public string EmployeeId => "E-1";
            public string FirstName => "Ann";
            public bool IsBlocked => false;
            public DateTime? LastLogin => null;
            public string LastName => "Lee";
            public int? LoginCount => null;
            public string Password => "secret";
            public string[] Permissions => new[] { "create:asset" };
            public IdNameValueObject[] Preferences => null;
            public Attachment SignatureImage => null;
            public string TenantId => "tenant::0";
            public UserSettings UserSettings => null;
            public string Id => "user::0";
        }

        [Fact]
        public void A_user_copied_from_the_sign_in_provider_belongs_to_the_given_tenant_and_its_password_is_never_stored()
        {
            var user = User.CreateNew("tenant::1", new StoredUser());

            Assert.Equal("tenant::1", user.TenantId);
            Assert.Equal("auth0|ann", user.AuthenticationProviderUserId);
            Assert.Equal(new[] { "create:asset" }, user.AllPermissions["tenant::1"]);
            Assert.Empty(user.Preferences);

            var json = JObject.Parse(JsonConvert.SerializeObject(user));
            Assert.Null(json["password"]);
            Assert.Null(json["permissions"]);
            Assert.Equal("ann@example.com", (string)json["email"]);
        }

        [Fact]
        public void A_pallet_item_reports_when_its_serial_number_and_manufacturer_are_both_filled_in()
        {
            var item = new PalletItem();
            var reports = new System.Collections.Generic.List<bool>();
            item.AfterUpdateRequiredFields += reports.Add;

            item.SerialNumber = "SN-1";
            item.ManufacturerId = "manufacturer::1";
            item.SerialNumber = "  ";

            Assert.Equal(new[] { false, true, false }, reports);
            Assert.Equal(FormStatus.InProgress, item.VisualInspectionForm.Status);

            var pallet = Pallet.CreateNew("tenant::1", "WO-17", 3, new[] { item }, IdNameValueObject.CreateNew("user::1", "ann@example.com"), "workOrder::1", PalletStatusType.InProgress, null, DateTime.UtcNow, null, 2);
            Assert.Equal("WO-17-3", pallet.Code);

            var stored = JsonConvert.DeserializeObject<Pallet>(JsonConvert.SerializeObject(pallet));
            Assert.Equal("  ", stored.Items.Single().SerialNumber);
            Assert.Equal(PalletStatusType.InProgress, stored.Status);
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

            var tree = LocationNode.BuildTreeNodes(new ObservableCollection<ILocation>
            {
                Make("location::yard", "Yard", null),
                Make("location::rack", "Rack A", "location::yard"),
                Make("location::shelf", "Shelf 1", "location::rack"),
                Make("location::bay", "Bay 4", "location::not-loaded"),
                Make("location::gate", "Gate", "location::yard")
            });

            Assert.Equal(new[] { "Yard", "Bay 4" }, tree.Select(n => n.Name));
            Assert.Equal(new[] { "Rack A", "Gate" }, tree[0].SubItems.Select(n => n.Name));
            Assert.Equal("Shelf 1", tree[0].SubItems[0].SubItems.Single().Name);
            Assert.Empty(tree[1].SubItems);
        }
    }
}

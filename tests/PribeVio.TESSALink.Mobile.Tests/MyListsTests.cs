/*
 * Tests of the jobs, job tasks and asset register screens, run against the shared MobileApp. Each
 * test fakes the domain services it needs through MobileApp.Domain.Set and switches between online
 * and local work with SetUseConnectedServices. MobileApp.Domain also records every service
 * request, with whether it was for connected services, and the offline test reads that record. The
 * other tests open screens through BackgroundProcessingService, let loading views through with
 * Shows or Attach, and check the view models and the calls the fakes recorded.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// My lists in the default layout: jobs, their tasks and a task's asset register.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class MyListsTests
    {
        public MyListsTests() => MobileApp.Start();

        /// <summary>
        /// Each call gives a new job with the same id "myJob::1", so tests can match that id
        /// without sharing one instance.
        /// </summary>
        private static MyJob Job()
        {
            var job = MyJob.CreateNew("tenant::t1");
            job.Id = "myJob::1";
            job.Name = "Pump overhaul";
            return job;
        }

        private static Asset Asset(string id, string number)
        {
            var asset = Model.Assets.Asset.CreateNew("tenant::t1");
            asset.Id = id;
            asset.Number = number;
            return asset;
        }

        /// <summary>The reader reports a scan as App does for every subscriber.</summary>
        private static void Scan(string barcode)
        {
            // OnBarcodeRead is a private static delegate on App, so it is read through reflection.
            // Calling it on the UI thread reports the scan to every subscriber, as the reader
            // does.
            var read = (Action<string>)typeof(App).GetField(nameof(App.OnBarcodeRead), BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            MobileApp.OnMain(() => read(barcode));
        }

        [Fact]
        public void Offline_the_lists_the_job_and_task_pages_and_the_register_all_work_on_the_local_database()
        {
            // With connected services off, each screen should ask for the local database services.
            App.CurrentSessionService.SetUseConnectedServices(false);
            // Domain.Requests is static and keeps growing across tests, so only the requests made
            // after this count are checked.
            var asked = MobileApp.Domain.Requests.Count;

            MobileApp.Create<JobListView>();
            MobileApp.Create<JobDetailsView>();
            MobileApp.Create<TaskListView>();
            MobileApp.Create<TaskDetailsView>();
            MobileApp.Create<AssetRegistryView>();

            // Only requests for the job domain service are kept, and the test expects six of them
            // in all from the five screens built above.
            var jobServices = MobileApp.Domain.Requests.Skip(asked).Where(x => x.Service == typeof(IJobDomainService)).ToArray();
            Assert.Equal(6, jobServices.Length);
            Assert.All(jobServices, x => Assert.False(x.Connected));
        }

        [Fact]
        public async Task New_task_on_the_job_page_opens_a_task_of_the_job_for_me_whose_register_opens_from_its_page()
        {
            // "get_Id" is the Id property's getter, so this fake user's Id is "user::me".
            var me = Fake<IUser>.Create((name, args) => name == "get_Id" ? "user::me" : null).Service;
            MobileApp.Domain.Set(Fake<IUserDomainService>.Create((name, args) => name == "GetByAuthenticationProviderUserId" ? me : null).Service);
            MobileApp.Domain.Set(Fake<IJobDomainService>.Create((name, args) => name == "GetById" ? Job() : null).Service);
            // With connected services on, the screens are given the fakes set above.
            App.CurrentSessionService.SetUseConnectedServices(true);
            MobileApp.Show(null);

            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<JobDetailsView>(new JobDetailsMessage(Job(), new ObservableCollection<MyJob>(), false)));
            var jobPage = (JobDetailsViewModel)(await MobileApp.Shows<JobDetailsView>()).BindingContext;
            // The new task page opens through a loading view, which Shows lets through.
            MobileApp.OnMain(() => jobPage.NewTaskCommand.Execute(null));
            var taskPage = (TaskDetailsViewModel)(await MobileApp.Shows<TaskDetailsView>()).BindingContext;
            MobileApp.OnMain(() => taskPage.ViewAssetRegisterCommand.Execute(null));
            var register = (AssetRegistryViewModel)(await MobileApp.Shows<AssetRegistryView>()).BindingContext;

            // The new task belongs to job "myJob::1" and is assigned to the current user only.
            Assert.True(taskPage.IsNew);
            Assert.Equal("myJob::1", taskPage.Model.JobId);
            Assert.Equal("user::me", Assert.Single(taskPage.Model.AssignedTo).Id);
            // The register must get the same task and job instances as the pages, not copies.
            Assert.Same(taskPage.Model, register.JobTask);
            Assert.Same(jobPage.Model, register.Job);
        }

        [Fact]
        public async Task A_new_job_saved_and_then_saved_again_on_its_page_is_created_and_listed_once()
        {
            var me = Fake<IUser>.Create((name, args) => name == "get_Id" ? "user::me" : null).Service;
            MobileApp.Domain.Set(Fake<IUserDomainService>.Create((name, args) => name == "GetByAuthenticationProviderUserId" ? me : null).Service);
            // CreateNew answers with a job whose id is "myJob::1", and CreateNewTask answers with
            // its third argument.
            var jobs = Fake<IJobDomainService>.Create((name, args) => name == "CreateNew" ? Job() : name == "CreateNewTask" ? args[2] : null);
            MobileApp.Domain.Set(jobs.Service);
            App.CurrentSessionService.SetUseConnectedServices(true);
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "create:my-job" };
            var list = new ObservableCollection<MyJob>();
            MobileApp.Show(null);
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<JobDetailsView>(new JobDetailsMessage(MyJob.CreateNew("tenant::t1"), list, true)));
            var jobPage = (JobDetailsViewModel)(await MobileApp.Shows<JobDetailsView>()).BindingContext;

            // The job is saved twice with new names, so the second save must update the job the
            // first save created, not create it again.
            foreach (var name in new[] { "Pump overhaul", "Pump overhaul, stage 2" })
            {
                jobPage.Model.Number = "J-1";
                jobPage.Model.Name = name;
                jobPage.Model.Color = "#FF0000";
                jobPage.Model.CustomerId = "tenant::c1";
                // Going back saves the job, which pushes a loading view, and Attach lets that view
                // do its work before the job page shows again.
                MobileApp.OnMain(() => jobPage.GoBackCommand.Execute(null));
                await Wait.Until(() => MobileApp.Top is LoadingView);
                MobileApp.Attach(MobileApp.Top);
                await Wait.Until(() => MobileApp.Top is JobDetailsView);
            }

            // Single requires exactly one CreateNew call and exactly one Update call, and that
            // Update must be for the id CreateNew gave.
            Assert.Single(jobs.Fake.CallsTo("CreateNew"));
            Assert.Equal("myJob::1", Assert.Single(jobs.Fake.CallsTo("Update")).Args[1]);
            // The list passed to the page must get the job once, not once for each save.
            Assert.Single(list);
        }

        [Fact]
        public async Task The_register_names_the_assets_of_a_task_read_online_and_adds_the_asset_of_a_scanned_barcode()
        {
            // GetByIds answers with asset::1 (H-1001), which the task already has, and Search
            // answers with asset::2 (H-1002), the asset the scan should find.
            var assets = Fake<IAssetDomainService>.Create((name, args) =>
                name == "GetByIds" ? new IAsset[] { Asset("asset::1", "H-1001") } :
                name == "Search" ? new IAsset[] { Asset("asset::2", "H-1002") } : null);
            MobileApp.Domain.Set(assets.Service);
            App.CurrentSessionService.SetUseConnectedServices(true);
            var task = MyJobTask.CreateNew("tenant::t1", "myJob::1");
            task.Assets = new[] { new MyJobTaskAsset { AssetId = "asset::1" } };
            MobileApp.Show(null);

            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AssetRegistryView>(new AssetRegistryViewMessage(Job(), task)));
            var page = await MobileApp.Shows<AssetRegistryView>();
            // The page is sent its appearing event, as the platform does on showing it, and only
            // then does the scan arrive.
            MobileApp.OnMain(() => ((IPageController)page).SendAppearing());
            Scan("BC-1002");
            // The scan may push a loading view, so Shows waits until the register is on top again.
            await MobileApp.Shows<AssetRegistryView>();

            var register = (AssetRegistryViewModel)page.BindingContext;
            await Wait.Until(() => register.FilteredItems.Count == 2);
            // The scanned asset is listed first, ahead of the asset the task already had.
            Assert.Equal(new[] { "H-1002", "H-1001" }, register.FilteredItems.Select(x => ((AssetProjection)x.Item.Asset).Number));
            Assert.True(task.Assets.Single(x => x.AssetId == "asset::2").IsAddedByBarcode);
            var searched = (ISearchCriteria<Asset>)assets.Fake.CallsTo("Search").Single().Args[1];
            // The search is by the barcode property with the scanned text lower-cased, so
            // "BC-1002" is searched as "bc-1002".
            Assert.Equal(("barcode", (object)"bc-1002"), (searched.Items.Single().PropertyName, searched.Items.Single().Value1));
        }
    }
}

/*
 * Classic-layout tests for label generation. The first opens My list with the label feature on,
 * checks that the Generate label button shows, and checks that the modal opened by it carries the
 * list's asset ids. The second builds the real label report service over the app's ReportService
 * and checks the PDF it writes to a temporary folder and opens. Both run inside Classic, which
 * hands over the main page, and fake the asset service and the application manager's answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.CustomReport.Aldato;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Custom;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.WebApi.Messages.TenantPreferences;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Classic layout: Generate label renders the label on the device through the app's report service.
    /// </summary>
    public partial class ClassicLayoutTests
    {
        /// <summary>The label service reads and keeps nothing: a unit of work without repositories.</summary>
        sealed class NoRepositories : IUnitOfWork
        {
            /// <summary>
            /// Every member returns null or does nothing, so any repository request made by the
            /// label service gets null back.
            /// </summary>
            public IHttpRepository AuthenticationRepository => null;
            public void Complete() { }
            public IFileRepository<T> GetFileRepository<T>() where T : DomainEntityFile, IAggregateRoot => null;
            public IRepository<T> GetRepository<T>() where T : DomainEntity, IAggregateRoot => null;
            public IRepository<T, TP> GetRepository<T, TP>() where T : DomainEntity, IAggregateRoot where TP : DomainEntity, IAggregateRoot => null;
        }

        [Fact]
        public Task My_list_offers_Generate_label_for_all_its_assets_when_the_tenant_has_the_label_feature() => Classic(async main =>
        {
            // The concrete type is needed to reach MyAssetListViewModel, which the interface does
            // not expose.
            var contents = (TESSALink.ViewModels.MainContents.MainContentsViewModel)Resolve<TESSALink.ViewModels.MainContents.IMainContentsViewModel>();
            var assets = new IAsset[] { Asset.CreateNew("tenant::t1").SetNumber("H-1001"), Asset.CreateNew("tenant::t1").SetNumber("H-1002") };
            // GetByIds returns the same two assets whatever ids are asked for.
            MobileApp.Domain.Set(Fake<IAssetDomainService>.Create((name, args) => name == "GetByIds" ? assets : null).Service);
            var preferences = new TenantPreferencesOutputMessage { CustomFeatures = new[] { CustomFeatureType.AldatoLabel } }.ToTenantPreferences();
            // SetValue with a null target sets a static property, so the label feature is on for
            // any screen that reads these preferences.
            typeof(TESSALink.ViewModels.MainContents.MainContentsViewModel).GetProperty("TenantPreferences").SetValue(null, preferences);

            MobileApp.OnMain(() => contents.NavigationCommand.Execute("myList"));
            Page page = null;
            // My list opens inside a CustomNavigationPage pushed on the main page; its CurrentPage
            // is the list view.
            await Wait.Until(() => (page = (main.Navigation.NavigationStack.LastOrDefault() as Controls.CustomNavigationPage)?.CurrentPage) is Assets.MyAssetListView);
            // As Android shows the page: its Appearing loads the list.
            MobileApp.OnMain(() => ((IPageController)page).SendAppearing());
            // The list loads asynchronously; the button is checked only once items are on the
            // list.
            await Wait.Until(() => contents.MyAssetListViewModel.HasItemsOnMyList);
            Assert.True(Views(page).OfType<Button>().Single(x => x.Text == "Generate label").IsVisible);
            Tap(page, "Generate label");

            var label = (GenerateLabelViewModel)(await Modal<Assets.GenerateLabelView>(main)).BindingContext;
            // The label modal receives the Ids of all the list's assets, in list order.
            Assert.Equal(assets.Select(x => ((DomainEntity)x).Id), label.AssetIds);
            // The modal is closed before the test ends.
            MobileApp.OnMain(() => main.Navigation.PopModalAsync());
        });

        [Fact]
        public Task Generate_label_writes_and_opens_a_label_with_each_assets_number_and_serial() => Classic(async main =>
        {
            // The Guid gives each run its own temporary folder.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tessalink-label-" + Guid.NewGuid().ToString("N"))).FullName;
            var assets = new IAsset[] { Asset.CreateNew("tenant::t1").SetNumber("H-1001").SetSerialNumber("SN-88001"), Asset.CreateNew("tenant::t1").SetNumber("H-1002").SetSerialNumber("SN-88002") };
            MobileApp.Domain.Set(Fake<IAssetDomainService>.Create((name, args) => name == "GetByIds" ? assets : null).Service);
            // The local label service over the report engine App() registers (ReportService).
            var context = new DefaultApplicationContext(new NoRepositories(), Fake<IMemoryCache>.Create().Service, Options.Create(new ApplicationOptions()), App.CurrentUser, Fake<IInstrumentation>.Create().Service);
            MobileApp.Domain.Set<IAldatoLabelReportDomainService>(new AldatoLabelReportDomainService(context, new ReportService(), App.CurrentUser, MobileApp.Domain));
            var manager = MobileApp.ApplicationManager.Fake;
            // Only the temp directory is answered, with the new folder, so the label file is
            // written there.
            manager.Answer = (name, args) => name == "get_ApplicationTempDirectory" ? folder : null;
            // The application manager fake is shared, so OpenFile calls from earlier tests may
            // already be recorded; the count taken now marks where this test's calls begin.
            var opened = manager.CallsTo("OpenFile").Count();
            try
            {
                var screen = (GenerateLabelViewModel)Resolve<IGenerateLabelViewModel>();
                screen.TenantId = "tenant::t1";
                // These ids are not checked by the fake, which returns both assets for any
                // GetByIds.
                screen.AssetIds = new[] { "asset::1", "asset::2" };

                MobileApp.OnMain(() => screen.GenerateLabelCommand.Execute(null));

                await Wait.Until(() => manager.CallsTo("OpenFile").Count() > opened);
                // The file is passed to OpenFile as a Uri; OriginalString gives back the path as
                // written.
                var file = ((Uri)manager.CallsTo("OpenFile").Last().Args[0]).OriginalString;
                Assert.EndsWith(".PDF", file);
                // The file opened as a PDF is one.
                using var pdf = UglyToad.PdfPig.PdfDocument.Open(File.ReadAllBytes(file));
                // The text of all pages is joined, so each number and serial may appear on any
                // page.
                var label = string.Concat(pdf.GetPages().Select(page => page.Text));
                Assert.All(new[] { "H-1001", "SN-88001", "H-1002", "SN-88002" }, text => Assert.Contains(text, label));
            }
            finally
            {
                // The finally block clears the answer and deletes the folder even when an
                // assertion fails.
                manager.Answer = null;
                Directory.Delete(folder, true);
            }
        });
    }
}

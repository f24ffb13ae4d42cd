/*
 * Default-layout tests, each run after MobileApp.Start in the MobileApp collection, that drive the
 * asset register, its options menu and the pallet details page with faked domain services. One
 * removes a selected asset from a two-asset task through the options menu. It checks that the job
 * fake's UpdateTask is called, that one asset is left and that the task is no longer dirty.
 * Another loads the shipped English translations and checks that no menu button shows a key-shaped
 * text. The pallet tests share PalletPage, which builds a pallet around one item and loads the
 * page, optionally pushed over a work order page. They then complete the pallet or submit an
 * assemble result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Mobile.Views.FracLog;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.WorkOrders;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// The default layout's jobs run again on the merged code: a task register's mass actions, RFID recycle's
    /// Clear and the frac log's pallet page.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class DefaultLayoutRecheckTests
    {
        public DefaultLayoutRecheckTests() => MobileApp.Start();

        /// <summary>
        /// Builds a pending task asset and attaches an asset with the same id and the given number.
        /// </summary>
        private static MyJobTaskAsset TaskAsset(string id, string number)
        {
            var asset = Asset.CreateNew("tenant::t1");
            asset.Id = id;
            asset.Number = number;
            var taskAsset = new MyJobTaskAsset { AssetId = id, IsPending = true };
            taskAsset.SetAsset(asset);
            return taskAsset;
        }

        [Fact]
        public async Task Removing_an_asset_from_the_register_saves_the_task_and_leaves_nothing_to_discard()
        {
            var jobs = Fake<IJobDomainService>.Create();
            MobileApp.Domain.Set(jobs.Service);
            App.CurrentSessionService.SetUseConnectedServices(true);
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "update:my-job-task" };
            var task = MyJobTask.CreateNew("tenant::t1", "myJob::1");
            task.Assets = new[] { TaskAsset("asset::1", "H-1001"), TaskAsset("asset::2", "H-1002") };
            MobileApp.Show(null);

            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AssetRegistryView>(new AssetRegistryViewMessage(task)));
            var page = await MobileApp.Shows<AssetRegistryView>();
            var register = (AssetRegistryViewModel)page.BindingContext;
            // The null-conditional lets the wait run before the list exists. A count of 2 means
            // both task assets are listed.
            await Wait.Until(() => register.FilteredItems?.Count == 2);
            // Only asset::2 is selected, so the removal must leave exactly asset::1, as asserted
            // at the end.
            register.FilteredItems.Single(x => x.Item.AssetId == "asset::2").IsSelected = true;
            MobileApp.OnMain(() => App.NavigationService.NavigateModalAsync(nameof(AssetRegistryOptionsView), page.AssetRegistryOptionsViewModel));
            MobileApp.OnMain(() => page.AssetRegistryOptionsViewModel.OnRemoveSelectedAssets());
            await Wait.Until(() => MobileApp.Top is LoadingView);
            MobileApp.Attach(MobileApp.Top);
            await Wait.Until(() => jobs.Fake.CallsTo("UpdateTask").Any());
            await MobileApp.Shows<AssetRegistryView>();

            Assert.Equal("asset::1", Assert.Single(task.Assets).AssetId);
            // The task is not dirty after UpdateTask, which shows the save left no pending change
            // behind.
            Assert.False(register.JobTask.GetIsDirty());
        }

        [Fact]
        public void The_register_menu_shows_its_actions_in_words_not_as_translation_keys()
        {
            // As MainActivity loads the shipped translations.
            App.TranslationService.AssemblyWithTranslationFiles = typeof(App).Assembly;
            App.TranslationService.ResourceFileNamePattern = "PribeVio.TESSALink.Mobile.Services.Translations.{0}.json";
            App.TranslationService.LocalCulture = "en-US";
            App.TranslationService.LoadTranslationFile();
            var menu = MobileApp.Create<AssetRegistryOptionsView>();

            // The pattern matches a PascalCase word of two or more capitalised parts. For example,
            // RemoveSelected matches, but Remove and Remove selected do not. A null text is tested
            // as an empty string.
            var keys = MobileApp.Descendants(menu).OfType<Xamarin.Forms.Button>().Select(x => x.Text)
                .Where(x => System.Text.RegularExpressions.Regex.IsMatch(x ?? "", "^[A-Z][a-z]+([A-Z][a-z]*)+$"));
            Assert.Empty(keys);
        }
    
        /// <summary>
        /// Deserialises a record from JSON with non-public default constructors allowed, for types
        /// built here from a few fields, such as the User.
        /// </summary>
        static T Record<T>(string json) =>
            JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });

        /// <summary>The pallet page opened from the work order page, as the work order page opens it.</summary>
        static async Task<(PalletDetailsView Page, PalletDetailsViewModel Screen)> PalletPage(PalletItem item, (IPalletDomainService Service, Fake<IPalletDomainService> Fake) pallets, bool fromWorkOrder = true)
        {
            // The pallet's level comes from the item's Level, so item.Level must be set or .Value
            // throws.
            var pallet = Pallet.CreateNew("tenant::t1", "WO-1", item.Level.Value, new[] { item }, IdNameValueObject.CreateNew("user::ivy", "ivy@example.com"), "workOrder::1", PalletStatusType.InProgress, null, DateTime.UtcNow, null, 3);
            pallet.Id = "pallet::1";
            MobileApp.Domain.Set(pallets.Service);
            MobileApp.Domain.Set(Fake<IManufacturerDomainService>.Create((name, args) => name == "GetAll" ? new Model.Manufacturers.IManufacturer[0] : null).Service);
            var page = MobileApp.Create<PalletDetailsView>();
            // With fromWorkOrder, the pallet page is pushed without animation over a work order
            // page, so leaving it shows that page again. Otherwise the pallet page is shown on its
            // own.
            var main = MobileApp.Show(fromWorkOrder ? MobileApp.Create<WorkOrderDetailsView>() : page);
            if (fromWorkOrder)
                MobileApp.OnMain(() => main.PushAsync(page, false));
            var screen = (PalletDetailsViewModel)page.BindingContext;
            var user = Record<User>("{\"id\":\"user::ivy\",\"email\":\"ivy@example.com\"}");
            // Load is awaited here rather than triggered by Appearing, so the page is already
            // loaded when it is returned.
            await screen.Load(new PalletDetailsViewMessage(WorkOrder.CreateNew("tenant::t1", "tenant::c1", "location::rig", "WO-1", 3, null, null, null, "Blue"), pallet, null, user));
            return (page, screen);
        }

        [Fact]
        public async Task A_completed_pallet_is_saved_and_the_work_order_page_shows_again()
        {
            var pallets = Fake<IPalletDomainService>.Create();
            var (page, screen) = await PalletPage(new PalletItem { Level = 1, SerialNumber = "SN-1", ManufacturerId = "manufacturer::flexco" }, pallets);

            MobileApp.OnMain(() => screen.CompleteCommand.Execute(null));
            await Wait.Until(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<Popups.AlertPopup>().Any());
            var question = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<Popups.AlertPopup>().Last();
            MobileApp.OnMain(() => ((IButtonController)MobileApp.Descendants(question).OfType<Button>().Last(x => x.Text == App.TranslationService.Translate("Yes"))).SendClicked());
            await Wait.Until(() => MobileApp.Top is LoadingView);
            MobileApp.Attach(MobileApp.Top);

            await Wait.Until(() => MobileApp.Top is WorkOrderDetailsView);
            // The pallet is the third argument of the Update call, and Single also asserts that
            // there was exactly one such call.
            Assert.Equal(PalletStatusType.Completed, ((Pallet)pallets.Fake.CallsTo("Update").Single().Args[2]).Status);
        }

        [Fact]
        public async Task The_assemble_panel_closes_when_its_result_is_submitted()
        {
            // Six null UTValues and an empty AssembleDisassembleForm give the item both forms.
            // Level 2 also becomes the pallet's level.
            var item = new PalletItem { Level = 2, WallThicknessForm = new WallThicknessForm { UTValues = new double?[6] }, AssembleDisassembleForm = new AssembleDisassembleForm() };
            var (page, screen) = await PalletPage(item, Fake<IPalletDomainService>.Create(), false);
            var row = screen.Items.Single();
            await Wait.Until(() => MobileApp.Descendants(page).OfType<PassFailView>().Any(x => x.IsAssembleDisassemble));
            var panel = MobileApp.Descendants(page).OfType<PassFailView>().Single(x => x.IsAssembleDisassemble);

            MobileApp.OnMain(() => row.IsSubmitingAssemblyDisassembly = true);
            // The panel is checked as visible right after the flag is set, so its hidden state
            // later comes from the submitted result and not from the panel never having opened.
            Assert.True(panel.IsVisible);
            MobileApp.OnMain(() => row.SetAssembleDisassemble(FormStatus.Pass, null, null));

            Assert.False(panel.IsVisible);
        }
    }
}

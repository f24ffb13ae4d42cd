/*
 * Drives the mobile app's default-layout asset screens through the MobileApp harness, which the
 * constructor starts, with domain services replaced by Fake objects that answer by the called
 * method's name. Screens open the way the app opens them, through
 * BackgroundProcessingService.Navigate on the main thread. The tests then run view-model commands
 * on the main thread and wait for the page or data they expect. Assertions check the view models,
 * the labels, buttons and entries found in the page tree, and the calls the fakes recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Mobile.Views.MassActions;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Users;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// The default layout's asset jobs: the search result list, one asset's details and its
    /// attribute, chip and check in/out screens, the list's "Add to list" and the mass actions.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class AssetJobsTests
    {
        /// <summary>
        /// The tests share the MobileApp collection, so xUnit runs them one at a time against the
        /// same app.
        /// </summary>
        public AssetJobsTests() => MobileApp.Start();

        /// <summary>
        /// Builds an asset that looks stored: a fixed id and number, with the dirty flag cleared so
        /// the screens treat it as unchanged.
        /// </summary>
        static Asset NewAsset(string id, string number)
        {
            var asset = Asset.CreateNew("tenant::t1").SetNumber(number);
            asset.Id = id;
            asset.SetIsDirty(false);
            return asset;
        }

        /// <summary>
        /// Works only for ContentPage pages; it walks MobileApp.Descendants of the page's content
        /// and keeps the elements of type T.
        /// </summary>
        static IEnumerable<T> All<T>(Page page) where T : Element =>
            MobileApp.Descendants(((ContentPage)page).Content).OfType<T>();

        /// <summary>Opens a screen as the app does (through the loading view) with the given values.</summary>
        static async Task<TPage> Open<TPage>(params object[] values) where TPage : Page
        {
            MobileApp.Show(null);
            // Navigation runs on the main thread; Shows then waits for the TPage it leads to, past
            // the loading view.
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<TPage>(values));
            var page = await MobileApp.Shows<TPage>();
            MobileApp.Attach(page);
            return page;
        }

        [Fact]
        public async Task After_the_pinned_assets_a_typed_search_finds_by_its_text()
        {
            var pinned = NewAsset("asset::pinned", "H-1");
            var typed = NewAsset("asset::typed", "V-1");
            // GetByIds, used for the pinned list, returns the pinned asset; Project, used for a
            // typed search, returns the typed one; any other call gets null.
            var assets = Fake<IAssetDomainService>.Create((name, args) =>
                name == "GetByIds" ? new IAsset[] { pinned } : name == "Project" ? new IAssetProjection[] { typed } : null);
            MobileApp.Domain.Set(assets.Service);
            App.CurrentSessionService.SetUseConnectedServices(true);
            App.CurrentSessionService.PinnedAssets.Add(pinned.Id);
            try
            {
                var search = MobileApp.Create<AssetSearchView>();
                var screen = (AssetSearchViewModel)search.BindingContext;
                MobileApp.Show(search);

                MobileApp.OnMain(() => screen.SearchByPinnedCommand.Execute(null));
                var pinnedList = await MobileApp.Shows<AssetListView>();
                // The pinned list must show its single asset before the typed search is started.
                await Wait.Until(() => ((AssetListViewModel)pinnedList.BindingContext).FilteredItems?.Count == 1);
                MobileApp.OnMain(() => screen.ManualEntryCommand.Execute("V-1"));
                // Waits until the top page has changed away from the pinned list, to either the
                // loading view or another list, so the Shows call below cannot return the pinned
                // list still on top.
                await Wait.Until(() => MobileApp.Top is LoadingView || (MobileApp.Top is AssetListView shown && shown != pinnedList));
                var typedList = (AssetListViewModel)(await MobileApp.Shows<AssetListView>()).BindingContext;
                await Wait.Until(() => typedList.FilteredItems?.Count == 1);

                Assert.Same(typed, typedList.FilteredItems.Single().Item);
                // GetByIds ran once, for the pinned list only: the typed search got its asset
                // through Project.
                Assert.Single(assets.Fake.CallsTo("GetByIds"));
            }
            finally
            {
                // PinnedAssets belongs to the session that every test in the collection shares, so
                // the id is removed even when an assertion fails.
                App.CurrentSessionService.PinnedAssets.Remove(pinned.Id);
            }
        }

        [Fact]
        public async Task The_attributes_of_an_asset_that_may_be_edited_offer_add_and_remove()
        {
            // The true passed after the asset opens the list as editable, which must make the
            // container of the Add button visible.
            var page = await Open<AssetAttributeListView>(NewAsset("asset::a1", "H-1"), true);

            var add = All<Button>(page).Single(x => x.Text == "Add");

            Assert.True(((VisualElement)add.Parent).IsVisible);
        }

        [Fact]
        public async Task A_chip_id_added_on_the_chip_page_is_typed_into_its_row_and_kept_on_confirm()
        {
            var asset = NewAsset("asset::a1", "H-1");
            var page = await Open<AssetChipIdListView>(asset, true);
            var screen = (AssetChipIdListViewModel)page.BindingContext;

            // AddNewCommand adds an empty row, and its Entry is waited for before any text is
            // typed into it.
            MobileApp.OnMain(() => screen.AddNewCommand.Execute(null));
            await Wait.Until(() => All<Entry>(page).Any());
            MobileApp.OnMain(() => All<Entry>(page).Single().Text = "E2000017");
            // Confirm writes the rows back onto the asset, whose ChipId then holds exactly the
            // typed id.
            MobileApp.OnMain(() => screen.ConfirmCommand.Execute(null));

            await Wait.Until(() => asset.ChipId.Any());
            Assert.Equal(new[] { "E2000017" }, asset.ChipId);
        }

        [Fact]
        public async Task An_asset_only_opened_or_just_saved_is_left_without_asking_and_shows_its_saved_tags()
        {
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "update:asset" };
            var stored = NewAsset("asset::a1", "H-1").SetTagIds(new[] { new TagAssociation { TagId = "tag::hose" } });
            stored.Tags = new[] { TenantIdNameValueObject.CreateNew("tag::hose", "Hose", "tenant::t1") };
            // Cleared again after the tags above are set, so the details screen opens on an asset
            // with no changes.
            stored.SetIsDirty(false);
            var saved = NewAsset("asset::a1", "H-1");
            saved.Tags = new[] { TenantIdNameValueObject.CreateNew("tag::hose", "Hose", "tenant::t1"), TenantIdNameValueObject.CreateNew("tag::valve", "Valve", "tenant::t1") };
            // GetById returns the stored asset and Update returns a different object with one more
            // tag, so the model after saving shows which of the two the screen kept.
            var assets = Fake<IAssetDomainService>.Create((name, args) => name == "GetById" ? stored : name == "Update" ? saved : null);
            MobileApp.Domain.Set(assets.Service);
            var page = await Open<AssetDetailsView>(stored);
            var screen = (AssetDetailsViewModel)page.BindingContext;
            await Wait.Until(() => screen.Model != null);

            Assert.False(screen.Model.GetIsDirty());

            screen.Model.TagIds = new[] { new TagAssociation { TagId = "tag::hose" }, new TagAssociation { TagId = "tag::valve" } };
            MobileApp.OnMain(() => screen.SaveCommand.Execute(null));
            // The save runs behind the loading view, which shows the success alert; the view is
            // attached so that alert can be acknowledged.
            await Wait.Until(() => MobileApp.Top is LoadingView);
            MobileApp.Attach(MobileApp.Top);
            Assert.Contains("The asset was saved.", await MobileApp.AcknowledgeAlert());

            // After saving, the screen holds the object that Update returned, and its tags label
            // joins the tag names with ", ".
            Assert.Same(saved, screen.Model);
            Assert.Contains(All<Label>(page), x => x.Text == "Hose, Valve");
            MobileApp.OnMain(() => screen.GoBackCommand.Execute(null));
            await Wait.Until(() => !(MobileApp.Top is AssetDetailsView));
            // Leaving right after a save raises no alert popup, so the user is not asked about
            // unsaved changes.
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<Popups.AlertPopup>());
        }

        [Fact]
        public async Task The_check_in_out_page_shows_the_assets_last_operation()
        {
            var asset = NewAsset("asset::a1", "H-1");
            var last = AssetCheckInOut.CreateNew("tenant::t1", asset.Id, IdNameValueObject.CreateNew("user::1", "Tina Tech"), DateTime.UtcNow, AssetCheckOperationType.CheckOut, IdNameValueObject.CreateNew("user::1", "Tina Tech"));
            // GetLatestByAsset answers only when the asset ids it receives include this asset; the
            // user service returns no users.
            MobileApp.Domain.Set(Fake<IAssetCheckInOutDomainService>.Create((name, args) => name == "GetLatestByAsset" && ((string[])args[1]).Contains(asset.Id) ? new IAssetCheckInOut[] { last } : null).Service);
            MobileApp.Domain.Set(Fake<IUserDomainService>.Create((name, args) => name == "GetAll" ? new User[0] : null).Service);

            var page = await Open<AssetCheckInOutView>(asset);

            await Wait.Until(() => All<Label>(page).Any(x => x.Text == "Tina Tech"));
            Assert.Same(last, ((AssetCheckInOutViewModel)page.BindingContext).LastOperations.Single());
        }

        [Fact]
        public async Task Assets_added_to_the_list_from_a_search_join_the_task_register_opened_next()
        {
            var found = NewAsset("asset::a1", "H-1");
            // Project finds the asset for the typed text, and GetByIds answers only for exactly
            // that one id, so the register's item can only come from the asset added to the list.
            var assets = Fake<IAssetDomainService>.Create((name, args) =>
                name == "Project" ? new IAssetProjection[] { found } : name == "GetByIds" && ((string[])args[1]).SequenceEqual(new[] { found.Id }) ? new IAsset[] { found } : null);
            MobileApp.Domain.Set(assets.Service);
            App.CurrentSessionService.SetUseConnectedServices(true);
            var list = await Open<AssetListView>(new AssetSearchCriteria { SearchText = "H-1" });
            var results = (AssetListViewModel)list.BindingContext;
            await Wait.Until(() => results.FilteredItems?.Count == 1);

            // The result row is checked, then AddToList puts the checked assets on My List.
            MobileApp.OnMain(() => results.CheckUncheckCommand.Execute(results.FilteredItems.Single()));
            MobileApp.OnMain(() => results.AddToListCommand.Execute(null));
            var task = MyJobTask.CreateNew("tenant::t1", "job::1");
            var register = await Open<AssetRegistryView>(new AssetRegistryViewMessage(MyJob.CreateNew("tenant::t1"), task));

            // Opening the register for a task moves My List's assets onto that task: the task
            // holds the asset, My List is empty, and the register shows one item.
            Assert.True(results.FilteredItems.Single().IsAddedToList);
            Assert.Equal(new[] { found.Id }, task.Assets.Select(x => x.AssetId));
            Assert.Empty(App.MyListAssetIds);
            Assert.Single(((AssetRegistryViewModel)register.BindingContext).Items);
        }

        [Fact]
        public async Task A_mass_action_page_reads_its_texts_from_the_shipped_translations()
        {
            // As App() does before the first page.
            App.TranslationService.AssemblyWithTranslationFiles = typeof(App).Assembly;
            // The culture fills {0} in the pattern, so en-US reads the en-US translation resource
            // from the app assembly.
            App.TranslationService.ResourceFileNamePattern = "PribeVio.TESSALink.Mobile.Services.Translations.{0}.json";
            App.TranslationService.LocalCulture = "en-US";
            App.TranslationService.LoadTranslationFile();

            // The options menu hands the selected ids on as a string array.
            var page = await Open<AssetListAddTagView>(new[] { "asset::a1", "asset::a2" });

            // The message counts the two ids that were handed in.
            Assert.Equal("Add tag to 2 Asset(s)", ((AssetListAddTagViewModel)page.BindingContext).Message);
            Assert.Equal("Add tag to selected assets", page.Title);
        }
    }
}

/*
 * Drives the mobile search and asset list screens end to end, with the asset and file domain
 * services replaced by fakes that record every call. A search types text into the search screen's
 * manual entry command and waits for the asset list to open. The tests then inspect the list's
 * filtered items, or read back from the fake which fields each `Project` call searched. Session
 * state such as connected mode and pinned assets is shared, so tests set it themselves. The
 * collection attribute keeps these tests from running in parallel with each other.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.Views;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Find assets: text typed on the search screen becomes the asset list's search criteria; with
    /// "any field" the list tries the fields one after the other until one finds something.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class AssetSearchTests
    {
        /// <summary>
        /// Runs before every test, so each one starts from a started app.
        /// </summary>
        public AssetSearchTests() => MobileApp.Start();

        /// <summary>
        /// For each recorded `Project` call, reads its second argument as asset search criteria and
        /// takes the one item that is not on "createdDate". `Single` throws if a call searched more
        /// than one other field, so each call is checked to search exactly one field.
        /// </summary>
        static (string Field, object Value)[] Searched(Fake<IAssetDomainService> assets) =>
            assets.CallsTo("Project")
                .Select(call => ((ISearchCriteria<AssetProjection>)call.Args[1]).Items.Single(x => x.PropertyName != "createdDate"))
                .Select(item => (item.PropertyName, item.Value1))
                .ToArray();

        /// <summary>
        /// Types the text on the search screen, online, and returns the asset list it opens.
        /// </summary>
        static async Task<AssetListView> OnlineSearch(string text)
        {
            // Online mode, so the search goes to the connected services.
            App.CurrentSessionService.SetUseConnectedServices(true);
            var search = MobileApp.Create<AssetSearchView>();
            MobileApp.Show(search);
            // Commands are run on the main thread, as the UI would run them.
            MobileApp.OnMain(() => ((AssetSearchViewModel)search.BindingContext).ManualEntryCommand.Execute(text));
            return await MobileApp.Shows<AssetListView>();
        }

        [Fact]
        public async Task Typed_text_opens_the_asset_list_with_the_assets_found_by_number()
        {
            var found = Asset.CreateNew("tenant::t1");
            found.Number = "A-100";
            // The fake answers `Project` with the one asset and returns null for every other call.
            var assets = Fake<IAssetDomainService>.Create((name, args) => name == "Project" ? new IAssetProjection[] { found } : null);
            MobileApp.Domain.Set(assets.Service);

            var screen = (AssetListViewModel)(await OnlineSearch("A-100")).BindingContext;
            await Wait.Until(() => screen.FilteredItems?.Count == 1);
            Assert.Same(found, screen.FilteredItems.Single().Item);
            // Typed "A-100" is searched on "number" in lower case, as "a-100".
            Assert.Equal(new[] { ("number", (object)"a-100") }, Searched(assets.Fake));
        }

        [Fact]
        public async Task Turning_the_pinned_filter_on_and_off_again_shows_the_search_results_again()
        {
            var found = Asset.CreateNew("tenant::t1").SetNumber("A-100");
            var pinned = Asset.CreateNew("tenant::t1").SetNumber("P-1");
            pinned.Id = "asset::pinned";
            var assets = Fake<IAssetDomainService>.Create((name, args) =>
                name == "Project" ? new IAssetProjection[] { found } : name == "GetByIds" ? new IAsset[] { pinned } : null);
            MobileApp.Domain.Set(assets.Service);
            // The pinned id is added to the shared session and taken out again at the end of the
            // test.
            App.CurrentSessionService.PinnedAssets.Add(pinned.Id);
            var list = await OnlineSearch("A-100");
            var screen = (AssetListViewModel)list.BindingContext;
            await Wait.Until(() => screen.FilteredItems?.Count == 1);

            // The first toggle shows only the pinned asset, fetched through `GetByIds`. The second
            // toggle turns the filter off and must bring back the search result.
            foreach (var shown in new[] { pinned, found })
            {
                MobileApp.OnMain(() => screen.FilterPinnedCommand.Execute(null));
                // Each toggle shows a loading view, which has to be attached before the list comes
                // back to the top.
                await Wait.Until(() => MobileApp.Top is LoadingView);
                MobileApp.Attach(MobileApp.Top);
                await Wait.Until(() => MobileApp.Top == list);
                Assert.Same(shown, screen.FilteredItems.Single().Item);
            }
            App.CurrentSessionService.PinnedAssets.Remove(pinned.Id);
        }

        /// <summary>
        /// The file's bytes are its own name in UTF-8, so the bytes an asset ends up with show
        /// which file it was given.
        /// </summary>
        static File Named(string name) => File.CreateNew("tenant::t1", name, System.Text.Encoding.UTF8.GetBytes(name));

        [Fact]
        public async Task Images_still_loading_when_a_status_filter_shrinks_the_list_are_each_given_to_their_own_asset()
        {
            var shown = new[] { "a", "b", "c" }.Select(name => Asset.CreateNew("tenant::t1").SetNumber("A-" + name)).ToArray();
            foreach (var asset in shown)
                asset.Image.InternalName = asset.Number + ".png";
            // Marking the middle asset out of service means the Active filter drops it, leaving 2
            // items.
            shown[1].CurrentStatus = AssetStatusType.OutOfService;
            // The first image's fetch waits until the filter has been applied.
            var firstFetch = new TaskCompletionSource<File>();
            // Only the fetch for "A-a.png" waits on the completion source. The other image fetches
            // complete at once.
            var files = Fake<IFileDomainService>.Create((name, args) =>
                name != "GetFileByName" ? null : (string)args[1] == "A-a.png" ? firstFetch.Task : Task.FromResult(Named((string)args[1])));
            MobileApp.Domain.Set(files.Service);
            MobileApp.Domain.Set(Fake<IAssetDomainService>.Create((name, args) => name == "Project" ? shown.ToArray<IAssetProjection>() : null).Service);
            var screen = (AssetListViewModel)(await OnlineSearch("A")).BindingContext;
            // The filter is applied only after image fetching has started, so the first fetch is
            // still pending when the list shrinks.
            await Wait.Until(() => files.Fake.CallsTo("GetFileByName").Any());

            MobileApp.OnMain(() => screen.AssetFilterOption = AssetFilterOption.Active);
            // Releasing the first fetch after the filter change checks that a late image still
            // goes to the asset that asked for it.
            firstFetch.SetResult(Named("A-a.png"));

            await Wait.Until(() => shown[2].Image.FileBytes != null);
            Assert.Equal(2, screen.FilteredItems.Count);
            // Every asset, including the filtered-out "A-b", holds the bytes of its own file name.
            Assert.Equal(new[] { "A-a.png", "A-b.png", "A-c.png" }, shown.Select(x => x.Image.FileBytes == null ? null : System.Text.Encoding.UTF8.GetString(x.Image.FileBytes)));
        }

        [Fact]
        public async Task Offline_search_by_any_field_tries_number_serial_and_description_but_not_server_only_fields()
        {
            // No handler, so each field search finds nothing and the screen moves on to the next
            // field.
            var assets = Fake<IAssetDomainService>.Create();
            MobileApp.Domain.Set(assets.Service);
            // Offline mode, which limits "any field" to the fields searchable on the device.
            App.CurrentSessionService.SetUseConnectedServices(false);
            var search = MobileApp.Create<AssetSearchView>();
            MobileApp.Show(search);

            MobileApp.OnMain(() => ((AssetSearchViewModel)search.BindingContext).ManualEntryCommand.Execute("pump"));

            await Wait.Until(() => MobileApp.Top is LoadingView);
            MobileApp.Attach(MobileApp.Top);
            // Once every field has found nothing, the user gets a "No data found." alert.
            Assert.Contains("No data found.", await MobileApp.AcknowledgeAlert());
            // Exactly three searches, on number, serial number and description in that order, each
            // with the typed text.
            Assert.Equal(new[] { ("number", (object)"pump"), ("serialNumber", "pump"), ("description", "pump") }, Searched(assets.Fake));
            // The last asset service request was made while not connected.
            Assert.False(MobileApp.Domain.Requests.Last(x => x.Service == typeof(IAssetDomainService)).Connected);
        }
    }
}

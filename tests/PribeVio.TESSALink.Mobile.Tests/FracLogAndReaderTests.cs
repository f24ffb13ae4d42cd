/*
 * Tests for the hose STS timer search, RFID recycle, the pallet details page, the magnetic
 * particle view, the dashboard charts and the asset list after a failed search. Domain services
 * are faked with answer functions keyed by method name, and in these lambdas every other call gets
 * null. AssetsFound runs the screen's real search criteria over an in-memory asset list, so a chip
 * read finds assets by the same expression the domain would build. Work queued behind a
 * LoadingView starts only once that view is attached, so the tests attach each loading view that
 * comes on top before waiting for the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using Newtonsoft.Json;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Mobile.Views.FracLog;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// The default layout's hose STS timer and RFID recycle (found by a chip read) and the frac log's
    /// pallet page.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public partial class FracLogAndReaderTests
    {
        /// <summary>
        /// A new instance is made for each test, so the app is started before every one.
        /// </summary>
        public FracLogAndReaderTests() => MobileApp.Start();

        /// <summary>
        /// An asset search as the domain runs it: the criteria become a predicate over the assets.
        /// </summary>
        static Fake<IAssetDomainService> AssetsFound(params Asset[] assets)
        {
            // Only Search calls whose second argument is asset search criteria are answered; any
            // other call, or a Search without such criteria, returns null.
            var (service, fake) = Fake<IAssetDomainService>.Create((name, args) =>
            {
                if (name != "Search" || !(args[1] is ISearchCriteria<Asset> criteria))
                    return null;
                // The criteria are turned into an expression and compiled, so the given assets are
                // filtered exactly as the screen's criteria select. In the chip test, a read of
                // "E200B007" can match H-7, which carries that chip, and not H-8, which has none.
                var predicate = new SearchCriteriaExpressionBuilder<Asset>().AddSearchCriteria(criteria).Build().Compile();
                // Cast to IAsset so the array has the element type the search returns.
                return assets.Where(predicate).Cast<IAsset>().ToArray();
            });
            MobileApp.Domain.Set(service);
            return fake;
        }

        /// <summary>
        /// Each hose is out of service and sits at "location::staging", the Id the STS test gives
        /// its staging location.
        /// </summary>
        static Asset Hose(string number, params string[] chips)
        {
            var asset = Asset.CreateNew("tenant::t1");
            asset.Id = "asset::" + number;
            asset.Number = number;
            asset.ChipId = chips;
            asset.LocationId = "location::staging";
            asset.CurrentStatus = AssetStatusType.OutOfService;
            return asset;
        }

        [Fact]
        public async Task A_chip_read_on_the_hose_STS_timer_opens_the_connection_of_the_staged_hose()
        {
            var staging = Location.CreateNew("tenant::t1", "Staging");
            // This Id matches the hoses' LocationId, so the found hose is the staged one.
            staging.Id = "location::staging";
            // Only GetOrCreateStagingConnection is answered, with the staging location; other
            // calls return null.
            MobileApp.Domain.Set(Fake<IHoseSTSTimerDomainService>.Create((name, args) => name == "GetOrCreateStagingConnection" ? staging : null).Service);
            AssetsFound(Hose("H-7", "E200B007"), Hose("H-8"));
            var search = MobileApp.Create<HoseSTSTimerSearchView>();
            MobileApp.Show(search);

            // The chip read comes in as it would from the reader, as an array of tag ids.
            MobileApp.OnMain(() => ((HoseSTSTimerSearchViewModel)search.BindingContext).OnTagRead(new[] { "E200B007" }));

            // The search runs behind one loading view, the connection screen opens behind another.
            await PastLoadingViews(() => MobileApp.Top is HoseSTSTimerConnectionListView);
        }

        /// <summary>
        /// Waits for the state, attaching each loading view that comes on top (work run behind one starts once it shows).
        /// </summary>
        static Task PastLoadingViews(Func<bool> reached)
        {
            // Wait.Until calls the lambda many times. The set makes sure each loading view is
            // attached once even while it stays on top across polls.
            var attached = new HashSet<Page>();
            return Wait.Until(() =>
            {
                // Add returns false for a loading view already attached, so it is not attached
                // again.
                if (MobileApp.Top is LoadingView loading && attached.Add(loading))
                    MobileApp.Attach(loading);
                return reached();
            });
        }

        [Fact]
        public async Task RFID_recycle_clears_the_not_found_chip_and_then_shows_the_next_chips_asset()
        {
            AssetsFound(Hose("H-5", "01A0E2"));
            var page = MobileApp.Create<RFIDRecycleView>();
            MobileApp.Show(page);
            var screen = (RFIDRecycleViewModel)page.BindingContext;
            // The screen is confirmed before any chip is read.
            MobileApp.OnMain(() => screen.ConfirmCommand.Execute(null));

            // "FFFF" is on no hose, so the lookup finds nothing and sets the not-found message.
            screen.OnTagRead(new[] { "FFFF" });
            // The lookup is asynchronous, so the test waits for the message instead of asserting
            // at once.
            await Wait.Until(() => screen.ErrorMessage == "Chip ID was not found.");
            MobileApp.OnMain(() => screen.ClearCommand.Execute(null));

            Assert.Equal(string.Empty, screen.ChipId);
            Assert.Equal(string.Empty, screen.ErrorMessage);
            Assert.True(screen.IsScanning);
            // After a clear, the screen is back to scanning with nothing changed that would count
            // as unsaved.
            Assert.False(screen.GetIsDirty());
            // A second read of the hose's own chip now finds H-5 and leaves no error behind.
            screen.OnTagRead(new[] { "01A0E2" });
            await Wait.Until(() => screen.IsAssetFound);
            Assert.Equal("H-5", screen.Asset.Number);
            Assert.Equal(string.Empty, screen.ErrorMessage);
        }

        /// <summary>
        /// AllowNonPublicDefaultConstructor lets Json.NET build types whose parameterless
        /// constructor is not public, filling the properties named in the JSON.
        /// </summary>
        static T Record<T>(string json) =>
            JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });

        static async Task<(PalletDetailsView Page, PalletDetailsViewModel Screen)> PalletPage(PalletItem item)
        {
            var pallet = Pallet.CreateNew("tenant::t1", "WO-1", 1, new[] { item }, IdNameValueObject.CreateNew("user::ivy", "ivy@example.com"), "workOrder::1", PalletStatusType.InProgress, null, DateTime.UtcNow, null, 3);
            pallet.Id = "pallet::1";
            var manufacturer = Record<Manufacturer>("{\"id\":\"manufacturer::flexco\",\"name\":\"FlexCo\"}");
            // Only GetById is answered, with the pallet built above.
            MobileApp.Domain.Set(Fake<IPalletDomainService>.Create((name, args) => name == "GetById" ? pallet : null).Service);
            // GetAll returns the single FlexCo manufacturer, so the page's manufacturer picker has
            // it at index 0.
            MobileApp.Domain.Set(Fake<IManufacturerDomainService>.Create((name, args) => name == "GetAll" ? new IManufacturer[] { manufacturer } : null).Service);
            var page = MobileApp.Create<PalletDetailsView>();
            MobileApp.Show(page);
            var screen = (PalletDetailsViewModel)page.BindingContext;
            var user = Record<User>("{\"id\":\"user::ivy\",\"email\":\"ivy@example.com\"}");
            // Load is awaited directly with the message, so the page's data is in place when the
            // helper returns.
            await screen.Load(new PalletDetailsViewMessage(WorkOrder.CreateNew("tenant::t1", "tenant::c1", "location::rig", "WO-1", 3, null, null, null, "Blue"), pallet, null, user));
            return (page, screen);
        }

        [Fact]
        public async Task A_pallet_item_gets_its_serial_number_and_manufacturer_on_the_pallet_page()
        {
            // An item with only a level has no serial number or manufacturer, so the screen starts
            // invalid.
            var item = new PalletItem { Level = 3 };
            var (page, screen) = await PalletPage(item);
            Assert.False(screen.IsValid);

            // The manufacturers arrive asynchronously. Setting SelectedIndex before the picker has
            // items would select nothing.
            await Wait.Until(() => MobileApp.Descendants(page).OfType<Picker>().Any(x => x.ItemsSource != null));
            MobileApp.OnMain(() =>
            {
                MobileApp.Descendants(page).OfType<Entry>().Single(x => x.Placeholder == "Serial number").Text = "SN-IRON-9";
                MobileApp.Descendants(page).OfType<Picker>().Single(x => x.Title == "Manufacturer").SelectedIndex = 0;
            });

            // Both controls write through to the pallet item, and with both set the screen becomes
            // valid.
            Assert.Equal("SN-IRON-9", item.SerialNumber);
            Assert.Equal("manufacturer::flexco", item.ManufacturerId);
            Assert.True(screen.IsValid);
        }

        [Fact]
        public async Task Magnetic_particle_dates_left_as_shown_are_saved_as_shown()
        {
            var item = new PalletItem { Level = 3, MagneticParticleForm = new MagneticParticleForm() };
            var row = new PalletItemRow(item);
            // The view starts hidden and is shown only after its row is set, as it is when opened
            // for an item.
            var view = new MagneticParticleView { IsVisible = false };
            MobileApp.OnMain(() =>
            {
                view.PalletItemRow = row;
                view.IsVisible = true;
                ((IButtonController)MobileApp.Descendants(view).OfType<Button>().Single(x => x.Text == "Submit")).SendClicked();
            });

            // The date pickers show today's date; submitting without changing them stores that
            // date in each of the three fields.
            Assert.Equal(DateTime.Today, item.MagneticParticleForm.AnnualGaugeCALDate);
            Assert.Equal(DateTime.Today, item.MagneticParticleForm.BlackLightCalDate);
            Assert.Equal(DateTime.Today, item.MagneticParticleForm.GaugeCALDate);
            Assert.True(row.IsSubmitingMagneticParticle);
        }

        [Fact]
        public async Task The_dashboard_charts_count_a_pallet_no_user_is_assigned_to()
        {
            var ivy = IdNameValueObject.CreateNew("user::ivy", "ivy@example.com");
            var pallets = new[]
            {
                Pallet.CreateNew("tenant::t1", "WO-1", 1, new PalletItem[0], ivy, "workOrder::1", PalletStatusType.Completed, null, DateTime.UtcNow.AddHours(-2), DateTime.UtcNow, 3),
                Pallet.CreateNew("tenant::t1", "WO-1", 2, new PalletItem[0], null, "workOrder::1", PalletStatusType.Completed, null, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, 3),
            };
            MobileApp.Domain.Set(Fake<IPalletDomainService>.Create((name, args) => name == "Search" ? pallets : null).Service);
            var screen = (DashboardViewModel)MobileApp.Create<DashboardView>().BindingContext;

            await screen.Load(new DashboardViewMessage(null));

            // Both pallets are charted, the unassigned one under a null name and ivy's under her
            // address.
            Assert.Equal(new[] { null, "ivy@example.com" }, screen.PalletsCompletedData.Select(x => x.XValue));
            Assert.Equal(2, screen.PassData.Count);
        }

        [Fact]
        public async Task The_average_time_per_pallet_item_is_a_users_pallet_hours_over_all_their_items()
        {
            var ivy = IdNameValueObject.CreateNew("user::ivy", "ivy@example.com");
            var now = DateTime.UtcNow;
            // Both pallets belong to ivy, so the chart has a single point for her.
            var pallets = new[]
            {
                Pallet.CreateNew("tenant::t1", "WO-1", 1, new[] { new PalletItem(), new PalletItem() }, ivy, "workOrder::1", PalletStatusType.Completed, null, now.AddHours(-2), now, 3),
                Pallet.CreateNew("tenant::t1", "WO-1", 2, new[] { new PalletItem(), new PalletItem() }, ivy, "workOrder::1", PalletStatusType.Completed, null, now.AddHours(-4), now, 3),
            };
            MobileApp.Domain.Set(Fake<IPalletDomainService>.Create((name, args) => name == "Search" ? pallets : null).Service);
            var screen = (DashboardViewModel)MobileApp.Create<DashboardView>().BindingContext;

            await screen.Load(new DashboardViewMessage(null));

            // 2 h + 4 h over 4 items.
            Assert.Equal(1.5, screen.AveragePalletItemTimeData.Single().YValue, 6);
        }

        [Fact]
        public async Task The_pallets_completed_chart_leaves_out_a_pallet_still_in_progress()
        {
            var ivy = IdNameValueObject.CreateNew("user::ivy", "ivy@example.com");
            var bob = IdNameValueObject.CreateNew("user::bob", "bob@example.com");
            var pallets = new[]
            {
                Pallet.CreateNew("tenant::t1", "WO-1", 1, new PalletItem[0], ivy, "workOrder::1", PalletStatusType.Completed, null, DateTime.Now, DateTime.Now, 3),
                Pallet.CreateNew("tenant::t1", "WO-1", 2, new PalletItem[0], bob, "workOrder::1", PalletStatusType.InProgress, null, DateTime.Now, null, 3),
            };
            MobileApp.Domain.Set(Fake<IPalletDomainService>.Create((name, args) => name == "Search" ? pallets : null).Service);
            var screen = (DashboardViewModel)MobileApp.Create<DashboardView>().BindingContext;

            await screen.Load(new DashboardViewMessage(null));

            Assert.Equal(new[] { "ivy@example.com" }, screen.PalletsCompletedData.Select(x => x.XValue));
        }

        [Fact]
        public async Task After_a_failed_search_the_asset_list_still_filters_by_pinned()
        {
            // Project fails with a faulted task, so the search behind the loading view throws
            // "Search failed".
            var (assets, fake) = Fake<IAssetDomainService>.Create((name, args) => name == "Project" ? Task.FromException<IAssetProjection[]>(new IgniteException("Search failed")) : null);
            MobileApp.Domain.Set(assets);
            // Connected services are switched on before the search runs.
            App.CurrentSessionService.SetUseConnectedServices(true);
            var search = MobileApp.Create<AssetSearchView>();
            MobileApp.Show(search);
            MobileApp.OnMain(() => ((AssetSearchViewModel)search.BindingContext).ManualEntryCommand.Execute("PO-1"));
            await Wait.Until(() => MobileApp.Top is LoadingView);
            MobileApp.Attach(MobileApp.Top);
            Assert.Contains("Search failed", await MobileApp.AcknowledgeAlert());
            // After the error is acknowledged, the asset list view still opens.
            var list = await MobileApp.Shows<AssetListView>();

            MobileApp.OnMain(() => ((AssetListViewModel)list.BindingContext).FilterPinnedCommand.Execute(null));

            // Filtering by pinned may first show a loading view; it is attached so the GetByIds
            // lookup behind it can run.
            await Wait.Until(() => MobileApp.Top is LoadingView || fake.CallsTo("GetByIds").Any());
            if (MobileApp.Top is LoadingView loading)
                MobileApp.Attach(loading);
            await Wait.Until(() => fake.CallsTo("GetByIds").Any());
            // No asset is pinned: the pinned list says so.
            Assert.Contains("No data found.", await MobileApp.AcknowledgeAlert());
        }
    }
}

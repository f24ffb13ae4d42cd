/*
 * Drives AssetListViewModel through its commands against fake domain services registered in a
 * ServiceProxy. The tests cover paging, barcode scans and the owner and location filters. Each
 * fake answers by method name, and the tests read what the screen asked for from the search
 * criteria passed as the second argument of Project. Commands run asynchronously, so each step
 * waits on the screen's Data or on recorded calls before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.ViewModels.Assets.AssetList;
using PribeVio.TESSALink.ViewModels.Services;
using Xunit;

namespace PribeVio.TESSALink.ViewModels.Tests
{
    /// <summary>
    /// Asset search with paging: the first page, then "load more" while the last page came back full.
    /// </summary>
    public class AssetListTests
    {
        /// <summary>
        /// The error handler and barcode reader are optional and fall back to plain fakes. Passing
        /// them by name lets a test replace one without the other.
        /// </summary>
        private static AssetListViewModel Screen(ServiceProxy proxy, IExceptionHandlerService errors = null, IBarcodeReaderService reader = null)
        {
            return new AssetListViewModel(Fake<IApplicationManager>.Create().Service, Fakes.User("read:asset"), proxy,
                errors ?? Fake<IExceptionHandlerService>.Create().Service, Fake<IGeolocationService>.Create().Service, Fake<ILoadingService>.Create().Service,
                Fakes.Alerts(true), reader ?? Fake<IBarcodeReaderService>.Create().Service, Fake<IInstrumentation>.Create().Service,
                Fake<INotificationService>.Create().Service, Fakes.Translation(), Fake<ICurrentSessionService>.Create().Service);
        }

        [Fact]
        public async Task Load_more_appends_the_next_page_until_a_page_comes_back_short()
        {
            var requestedPages = new List<int?>();
            // Pages 1 and 2 come back with 50 rows and page 3 with 7, so load more should be
            // offered twice and then withdrawn. A request for a page not in this dictionary would
            // throw from the lookup.
            var pageSizes = new Dictionary<int, int> { [1] = 50, [2] = 50, [3] = 7 };
            var assets = Fake<IAssetDomainService>.Create((name, args) =>
            {
                if (name != "Project")
                    return null;
                var criteria = (ISearchCriteria<AssetProjection>)args[1];
                requestedPages.Add(criteria.PageNumber);
                // Numbers such as P2-13 make every row unique across pages. The distinct count at
                // the end relies on this to catch a page appended twice.
                return Enumerable.Range(0, pageSizes[criteria.PageNumber.Value])
                    .Select(i => { var asset = Asset.CreateNew("tenant::t1"); asset.Number = $"P{criteria.PageNumber}-{i}"; return (IAssetProjection)asset; })
                    .ToArray();
            }).Service;
            var proxy = new ServiceProxy()
                .Add(assets)
                .Add(Fake<IUserDomainService>.Create().Service)
                .Add(Fake<ITenantDomainService>.Create().Service)
                .Add(Fake<IFileDomainService>.Create().Service);
            var screen = Screen(proxy);

            screen.SearchCommand.Execute(null);
            await Wait.Until(() => screen.Data.Count == 50);
            Assert.True(screen.SearchMoreCommand.CanExecute(null));

            screen.SearchMoreCommand.Execute(null);
            await Wait.Until(() => screen.Data.Count == 100);
            Assert.True(screen.SearchMoreCommand.CanExecute(null));

            screen.SearchMoreCommand.Execute(null);
            await Wait.Until(() => screen.Data.Count == 107);

            // Pages must be requested in the order 1, 2, 3, and none after page 3 returns its 7
            // rows.
            Assert.Equal(new int?[] { 1, 2, 3 }, requestedPages);
            Assert.Equal(107, screen.Data.Select(x => x.Number).Distinct().Count());
            // After the short page, with 50 + 50 + 7 = 107 rows shown, load more is no longer
            // offered.
            Assert.False(screen.SearchMoreCommand.CanExecute(null));
        }

        [Fact]
        public async Task Scanning_two_barcodes_one_after_the_other_lists_the_assets_of_both_scans()
        {
            var scanned = new[] { "B-1", "B-2" }.Select(barcode => { var asset = Asset.CreateNew("tenant::t1"); asset.Barcode = barcode; return asset; }).ToArray();
            // Each Read call dequeues the next barcode, so the first scan reads B-1 and the second
            // B-2. A third scan would throw on the empty queue.
            var readings = new Queue<string>(scanned.Select(x => x.Barcode));
            var assets = Fake<IAssetDomainService>.Create((name, args) =>
            {
                if (name != "Project")
                    return null;
                // The fake takes the barcode criterion from the search and matches it ignoring
                // case, so each scan returns only its own asset.
                var barcode = (string)((ISearchCriteria<AssetProjection>)args[1]).Items.Single(x => x.PropertyName == "barcode").Value1;
                return scanned.Where(x => string.Equals(x.Barcode, barcode, System.StringComparison.OrdinalIgnoreCase)).ToArray<IAssetProjection>();
            }).Service;
            var proxy = new ServiceProxy()
                .Add(assets)
                .Add(Fake<IFileDomainService>.Create().Service);
            var screen = Screen(proxy, reader: Fake<IBarcodeReaderService>.Create((name, args) => name == "Read" ? readings.Dequeue() : null).Service);

            screen.ScanBarcodeCommand.Execute(null);
            // Data starts out null, hence the null-conditional check. The second wait looks for
            // B-2 in the list rather than for a count.
            await Wait.Until(() => screen.Data?.Count == 1);
            screen.ScanBarcodeCommand.Execute(null);
            await Wait.Until(() => screen.Data.Contains(scanned[1]));

            // Both assets appear, in scan order, so the second scan adds to the list instead of
            // replacing it.
            Assert.Equal(scanned, screen.Data);
        }

        [Fact]
        public async Task Clearing_the_owner_after_picking_a_location_with_sub_locations_still_searches()
        {
            var errors = new List<object>();
            // The second value keeps the record of calls, so the test can inspect the criteria
            // sent to Project.
            var (assets, searches) = Fake<IAssetDomainService>.Create((name, args) => name == "Project" ? new IAssetProjection[0] : null);
            var proxy = new ServiceProxy()
                .Add(assets)
                .Add(Fake<IUserDomainService>.Create().Service)
                .Add(Fake<ILocationDomainService>.Create((name, args) => name == "GetAllChildren" ? new ILocation[0] : null).Service)
                .Add(Fake<IFileDomainService>.Create().Service);
            var screen = Screen(proxy, Fake<IExceptionHandlerService>.Create((name, args) => { errors.Add(args[0]); return null; }).Service);
            // An owner, a location and the sub-location option are all set before the owner is
            // cleared.
            screen.OwnerSearchCriteria = IdNameValueObject.CreateNew("tenant::t2", "Customer");
            screen.LocationSearchCriteria = IdNameValueObject.CreateNew("location::1", "Yard");
            screen.IncludeSubLocationsSearchCriteria = true;

            // After the owner is cleared, the search below is expected to raise no error and to
            // send no locationId criterion.
            screen.ClearOwnerSearchCriteriaCommand.Execute(null);
            screen.SearchCommand.Execute(null);
            // The wait ends on either a search or an error, so a failing search stops it instead
            // of leaving it waiting.
            await Wait.Until(() => searches.CallsTo("Project").Any() || errors.Any());

            Assert.Empty(errors);
            Assert.DoesNotContain(((ISearchCriteria<AssetProjection>)searches.CallsTo("Project").Single().Args[1]).Items, x => x.PropertyName == "locationId");
        }
    }
}

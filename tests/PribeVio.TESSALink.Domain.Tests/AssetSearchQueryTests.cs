/*
 * Seeds assets and links them to other documents: forms carrying a work order or customer PO
 * through `FormOf`, check-outs and check-ins, expiry dates and chip ids. Each test then builds a
 * `SearchCriteria<AssetProjection>`, runs `IAssetDomainService.Project` and compares the returned
 * numbers or ids. xUnit builds a new class instance for each test, so every test gets its own
 * `DomainHost`, and `Dispose` releases it afterwards. The paging tests fetch pages of two out of
 * three matches and check that the pages neither repeat nor drop an asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    /// <summary>
    /// The asset searches whose queries join assets to other documents: by a form's work order or
    /// customer PO, and by the last check-in/out.
    /// </summary>
    public class AssetSearchQueryTests : IDisposable
    {
        /// <summary>
        /// One host per test instance, so data seeded by one test is never seen by another.
        /// </summary>
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private IAssetDomainService Assets => _host.Service<IAssetDomainService>();

        /// <summary>
        /// Makes one inspection template per asset and creates a form from it. It sets the asset,
        /// order and PO before `Add`, so the stored form already carries them when a search runs.
        /// </summary>
        private async Task<Form> FormOf(Asset asset, string order, string custPO)
        {
            var template = await Seed.InspectionTemplate(_host, "Inspection of " + asset.Number);
            var form = (Form)await _host.Service<IFormDomainService>().CreateFromTemplate(_host.TenantId, template.Id);
            form.SetAsset(new FormAsset(asset)).SetOrder(order).SetCustPO(custPO);
            await _host.Repository<Form>().Add(_host.TenantId, form);
            return form;
        }

        /// <summary>
        /// Search by work order, as the asset list sends it (no other asset criteria): the assets
        /// that have a form of that order, read from the assets themselves.
        /// </summary>
        [Fact]
        public async Task WorkOrderSearchFindsTheAssetsWhoseFormsCarryTheOrder()
        {
            await Seed.Basics(_host);
            var first = await Seed.Asset(_host, "A-300");
            var second = await Seed.Asset(_host, "A-301");
            var other = await Seed.Asset(_host, "A-302");
            await FormOf(first, "WO-77", "PO-1");
            // The padding and lower case are deliberate: the assertion below expects this form to
            // match "WO-77" as well.
            await FormOf(second, " wo-77 ", null);
            // Shares PO-1 with the first form but has a different order, so it shows the PO plays
            // no part in a work-order search.
            await FormOf(other, "WO-78", "PO-1");

            var searchCriteria = SearchCriteria<AssetProjection>.CreateNew();
            searchCriteria.AddItem("form.order", SearchCriteriaOperation.Contains, "WO-77", null, SearchCriteriaCondition.And, true);
            // The page is larger than the three seeded assets, so one page holds every match.
            searchCriteria.PageSize = 251;
            searchCriteria.PageNumber = 1;
            var found = await Assets.Project(_host.TenantId, searchCriteria, false, false, true);

            // Sorting removes any dependence on the order the query returns.
            Assert.Equal(new[] { "A-300", "A-301" }, found.Select(x => x.Number).OrderBy(x => x));
            // The key puts `first.Id` ahead of anything else. A result of [second, first] gets
            // keys 1, 0 and sorts to [first, second], matching the expected array whatever order
            // comes back.
            Assert.Equal(new[] { first.Id, second.Id }, found.Select(x => ((AssetProjection)x).Id).OrderBy(x => x == first.Id ? 0 : 1));
        }

        /// <summary>
        /// "Load more" on the asset list filtered by work order and "Checked Out": page 2 holds
        /// the assets after page 1, none of page 1's again.
        /// </summary>
        [Fact]
        public async Task CheckedOutWorkOrderSearchPageTwoHoldsOnlyTheAssetsAfterPageOne()
        {
            await Seed.Basics(_host);
            var ivy = IdNameValueObject.CreateNew("user::ivy", "Ivy Inspector");
            var ids = new List<string>();
            foreach (var number in new[] { "P-1", "P-2", "P-3" })
            {
                var asset = await Seed.Asset(_host, number);
                ids.Add(asset.Id);
                await FormOf(asset, "WO-90", null);
                // Every asset is checked out now, so all three match both the order filter and the
                // check-out filter.
                await _host.Service<IAssetCheckInOutDomainService>().CreateNew(_host.TenantId, AssetCheckInOut.CreateNew(_host.TenantId, asset.Id, ivy, DateTime.UtcNow, AssetCheckOperationType.CheckOut, ivy));
            }

            // Builds identical criteria on each call, so two pages differ only in page number.
            async Task<string[]> Page(int pageNumber)
            {
                var searchCriteria = SearchCriteria<AssetProjection>.CreateNew();
                searchCriteria.AddItem("form.order", SearchCriteriaOperation.Contains, "WO-90", null, SearchCriteriaCondition.And, true);
                // The stored form of AssetCheckOperationType.CheckOut.
                searchCriteria.AddItem("assetCheckInOut.operationType", SearchCriteriaOperation.Equal, "Check-Out", null, SearchCriteriaCondition.And, ignorePropertyValidation: true);
                // With three matches and a page size of two, page 1 must hold two assets and page
                // 2 the one left.
                searchCriteria.PageSize = 2;
                searchCriteria.PageNumber = pageNumber;
                return (await Assets.Project(_host.TenantId, searchCriteria, false)).Select(x => ((AssetProjection)x).Id).ToArray();
            }

            var first = await Page(1);
            var second = await Page(2);

            Assert.Equal(2, first.Length);
            // `Except` keeps seeding order. If page 1 is [P-1, P-3], page 2 must be exactly [P-2];
            // a repeat from page 1 or an empty page fails.
            Assert.Equal(ids.Except(first), second);
        }

        /// <summary>
        /// Search by work order and "check-in" (the filter's text form, which also lists the
        /// assets never checked in or out): the two pages together hold every match once.
        /// </summary>
        [Fact]
        public async Task CheckedInWorkOrderSearchPagesHoldEveryMatchOnce()
        {
            await Seed.Basics(_host);
            var ivy = IdNameValueObject.CreateNew("user::ivy", "Ivy Inspector");
            var ids = new List<string>();
            foreach (var number in new[] { "Q-1", "Q-2", "Q-3" })
            {
                var asset = await Seed.Asset(_host, number);
                ids.Add(asset.Id);
                await FormOf(asset, "WO-91", null);
            }
            var checkInOuts = _host.Service<IAssetCheckInOutDomainService>();
            // Q-1 is checked out an hour ago and checked in now, so its latest operation is a
            // check-in. Q-2 and Q-3 are never checked, and per the summary they still belong in
            // the results.
            await checkInOuts.CreateNew(_host.TenantId, AssetCheckInOut.CreateNew(_host.TenantId, ids[0], ivy, DateTime.UtcNow.AddHours(-1), AssetCheckOperationType.CheckOut, ivy));
            await checkInOuts.CreateNew(_host.TenantId, AssetCheckInOut.CreateNew(_host.TenantId, ids[0], ivy, DateTime.UtcNow, AssetCheckOperationType.CheckIn, ivy));

            async Task<string[]> Page(int pageNumber)
            {
                var searchCriteria = SearchCriteria<AssetProjection>.CreateNew();
                searchCriteria.AddItem("form.order", SearchCriteriaOperation.Contains, "WO-91", null, SearchCriteriaCondition.And, true);
                // The lower-case "check-in" is the text form of the filter, unlike the "Check-Out"
                // spelling used in the other tests.
                searchCriteria.AddItem("assetCheckInOut.operationType", SearchCriteriaOperation.Equal, "check-in", null, SearchCriteriaCondition.And, ignorePropertyValidation: true);
                searchCriteria.PageSize = 2;
                searchCriteria.PageNumber = pageNumber;
                return (await Assets.Project(_host.TenantId, searchCriteria, false)).Select(x => ((AssetProjection)x).Id).ToArray();
            }

            // Both pages are concatenated. A repeated asset would add an extra element and a
            // dropped one would leave a gap, and either breaks the comparison below.
            var pages = (await Page(1)).Concat(await Page(2)).ToArray();

            // Both sides are sorted because only which assets appear, once each, matters, not
            // their page or order.
            Assert.Equal(ids.OrderBy(x => x), pages.OrderBy(x => x));
        }

        /// <summary>
        /// Checked-out assets expiring from a date on (a range filter with only its start date):
        /// those expiring that day or later, not one that expired before.
        /// </summary>
        [Fact]
        public async Task CheckedOutSearchByExpiryFromADateFindsTheAssetsExpiringFromThatDay()
        {
            await Seed.Basics(_host);
            var ivy = IdNameValueObject.CreateNew("user::ivy", "Ivy Inspector");
            // All expiries fall at noon UTC. E-1 lies before the start date, E-2 on it and E-3
            // after it.
            var expiries = new[]
            {
                ("E-1", new DateTime(2026, 3, 20, 12, 0, 0, DateTimeKind.Utc)),
                ("E-2", new DateTime(2026, 4, 1, 12, 0, 0, DateTimeKind.Utc)),
                ("E-3", new DateTime(2026, 9, 15, 12, 0, 0, DateTimeKind.Utc))
            };
            foreach (var (number, expiry) in expiries)
            {
                var asset = await Seed.Asset(_host, number);
                // Sets the expiry through the mass-edit path, one asset at a time.
                await Assets.EditProperties(_host.TenantId, new BasicAssetProperties { ExpiryDate = expiry }, new[] { asset.Id });
                await _host.Service<IAssetCheckInOutDomainService>().CreateNew(_host.TenantId, AssetCheckInOut.CreateNew(_host.TenantId, asset.Id, ivy, DateTime.UtcNow, AssetCheckOperationType.CheckOut, ivy));
            }

            var searchCriteria = SearchCriteria<AssetProjection>.CreateNew();
            searchCriteria.AddItem("assetCheckInOut.operationType", SearchCriteriaOperation.Equal, "Check-Out", null, SearchCriteriaCondition.And, ignorePropertyValidation: true);
            // Only the start of the range is given and the end is null. E-2, expiring at noon on
            // the start day, must be found; E-1 in March must not.
            searchCriteria.AddItem("expiryDate", SearchCriteriaOperation.Between, "2026-04-01", null);
            searchCriteria.PageSize = 251;
            searchCriteria.PageNumber = 1;
            var found = await Assets.Project(_host.TenantId, searchCriteria, false);

            Assert.Equal(new[] { "E-2", "E-3" }, found.Select(x => x.Number).OrderBy(x => x));
        }

        /// <summary>
        /// Checked-out assets without a given chip id: those not carrying it, the one that does
        /// left out.
        /// </summary>
        [Fact]
        public async Task CheckedOutSearchWithoutAChipIdLeavesOutTheAssetCarryingIt()
        {
            await Seed.Basics(_host);
            var ivy = IdNameValueObject.CreateNew("user::ivy", "Ivy Inspector");
            var tagged = await Seed.Asset(_host, "C-1");
            // `AddChipId` changes the asset in memory, and `Update` stores it so the search can
            // see the chip.
            await _host.Repository<Asset>().Update(_host.TenantId, tagged.Id, tagged.AddChipId("chip-1"));
            var plain = await Seed.Asset(_host, "C-2");
            foreach (var asset in new[] { tagged, plain })
            {
                await _host.Service<IAssetCheckInOutDomainService>().CreateNew(_host.TenantId, AssetCheckInOut.CreateNew(_host.TenantId, asset.Id, ivy, DateTime.UtcNow, AssetCheckOperationType.CheckOut, ivy));
            }

            var searchCriteria = SearchCriteria<AssetProjection>.CreateNew();
            searchCriteria.AddItem("assetCheckInOut.operationType", SearchCriteriaOperation.Equal, "Check-Out", null, SearchCriteriaCondition.And, ignorePropertyValidation: true);
            // Both assets are checked out, so only the chip filter can tell them apart.
            searchCriteria.AddItem("chipId", SearchCriteriaOperation.NotIn, "chip-1", null, SearchCriteriaCondition.And, ignorePropertyValidation: true);
            searchCriteria.PageSize = 251;
            searchCriteria.PageNumber = 1;
            var found = await Assets.Project(_host.TenantId, searchCriteria, false);

            Assert.Equal(new[] { "C-2" }, found.Select(x => x.Number));
        }
    }
}

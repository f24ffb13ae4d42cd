/*
 * Holds three groups of rule tests, each with its own host and seeded basics. Tenant-access tests
 * add another tenant's tenant, location and asset straight through the repositories under that
 * tenant's id. They then call the services as the host tenant and expect a refusal. Not-found
 * tests ask for ids or numbers that were never stored. Validation tests check that refused entries
 * throw and leave the stored records as they were.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkOrders;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    /// <summary>
    /// Another company's records stay out of reach of the signed-in tenant.
    /// </summary>
    public class TenantAccessTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Adds another tenant, a location of its own and an asset placed there, each through the
        /// repositories under the other tenant's id. The services' checks therefore play no part in
        /// creating them. It returns the asset and the location.
        /// </summary>
        private async Task<(Asset asset, Location location)> ForeignRecords()
        {
            await Seed.Basics(_host);
            var other = Tenant.CreateNew("Rival Rentals");
            other.Id = "tenant::rival";
            await _host.SyncedBefore(other.Id);
            await _host.Repository<Tenant>().Add(other.Id, other);
            var location = Location.CreateNew(other.Id, "Rival yard");
            await _host.Repository<Location>().Add(other.Id, location);
            // Each setter returns the asset, so number, owner and location are set in one chain.
            var asset = Asset.CreateNew(other.Id).SetNumber("X-1").SetOwnerId(other.Id).SetLocationId(location.Id);
            await _host.Repository<Asset>().Add(other.Id, asset);
            return (asset, location);
        }

        [Fact]
        public async Task AnotherTenantsAssetCannotBeOpened()
        {
            var (asset, _) = await ForeignRecords();

            // The refusal is a TESSALinkException whose message contains "do not have access".
            var refused = await Assert.ThrowsAsync<TESSALinkException>(() => _host.Service<IAssetDomainService>().GetById(_host.TenantId, asset.Id));
            Assert.Contains("do not have access", refused.Message);
        }

        [Fact]
        public async Task MassEditOfASelectionHoldingAnotherTenantsAssetChangesNothing()
        {
            var (foreign, _) = await ForeignRecords();
            var mine = await Seed.Asset(_host, "M-1");

            // The selection mixes one of the host tenant's assets with one foreign asset, and the
            // whole mass edit must throw.
            await Assert.ThrowsAsync<TESSALinkException>(() => _host.Service<IAssetDomainService>().EditProperties(_host.TenantId, new BasicAssetProperties { Barcode = "BC-X" }, new[] { mine.Id, foreign.Id }));

            // Neither asset got the barcode, so the edit was refused as a whole instead of being
            // applied to the host's own asset first.
            Assert.Null((await _host.Repository<Asset>().FindById(_host.TenantId, mine.Id)).Barcode);
            // The foreign asset is read back under its own tenant id.
            Assert.Null((await _host.Repository<Asset>().FindById(foreign.TenantId, foreign.Id)).Barcode);
        }

        [Fact]
        public async Task AnotherTenantsLocationCannotBeRead()
        {
            var (_, location) = await ForeignRecords();

            await Assert.ThrowsAsync<TESSALinkException>(() => _host.Service<ILocationDomainService>().GetById(_host.TenantId, location.Id));
        }
    }

    /// <summary>
    /// A record asked for by an id or number the device does not hold.
    /// </summary>
    public class NotFoundTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        [Fact]
        public async Task UnknownAssetIdIsReportedNotFound()
        {
            await Seed.Basics(_host);

            // A missing id raises the more specific TESSALinkNotFoundException.
            await Assert.ThrowsAsync<TESSALinkNotFoundException>(() => _host.Service<IAssetDomainService>().GetById(_host.TenantId, "asset::missing"));
        }

        [Fact]
        public async Task AssetCannotBeCreatedAtALocationThatDoesNotExist()
        {
            await Seed.Basics(_host);
            // No location with this id was ever added.
            var draft = Asset.CreateNew(_host.TenantId).SetNumber("N-1").SetOwnerId(_host.TenantId).SetLocationId("location::gone");

            var refused = await Assert.ThrowsAsync<TESSALinkException>(() => _host.Service<IAssetDomainService>().CreateNew(_host.TenantId, draft));

            // Both the exact message and the empty asset list are checked, so a partial save would
            // fail the test.
            Assert.Equal("Invalid Asset Location.", refused.Message);
            Assert.Empty(await _host.Repository<Asset>().GetAll(_host.TenantId));
        }

        [Fact]
        public async Task UnknownWorkOrderNumberFindsNothing()
        {
            await Seed.Basics(_host);
            // WO-1 is stored first, so the lookup for WO-2 runs against a store that is not empty.
            await _host.Service<IWorkOrderDomainService>().CreateNew(_host.TenantId, WorkOrder.CreateNew(_host.TenantId, _host.TenantId, "location::yard", "WO-1", 1, null, null, null, null));

            // An unknown number gives null rather than an exception, unlike the unknown ids in the
            // other tests.
            Assert.Null(await _host.Service<IWorkOrderDomainService>().GetByNumber(_host.TenantId, "WO-2"));
        }

        [Fact]
        public async Task UnknownHoseStringIsReportedNotFound()
        {
            await Seed.Basics(_host);

            await Assert.ThrowsAsync<TESSALinkNotFoundException>(() => _host.Service<IHoseSTSTimerDomainService>().GetById(_host.TenantId, "hoseString::missing"));
        }
    }

    /// <summary>
    /// Entries the jobs refuse, leaving the stored data as it was.
    /// </summary>
    public class ValidationTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        [Fact]
        public async Task AssetNumberIsUniqueIgnoringCaseAndSpaces()
        {
            await Seed.Basics(_host);
            await Seed.Asset(_host, "P-100");
            // " p-100 " differs from the seeded "P-100" only in case and surrounding spaces.
            var draft = Asset.CreateNew(_host.TenantId).SetNumber(" p-100 ").SetOwnerId(_host.TenantId).SetLocationId("location::yard");

            await Assert.ThrowsAsync<TESSALinkException>(() => _host.Service<IAssetDomainService>().CreateNew(_host.TenantId, draft));
            // The array overload of CreateNew must apply the same uniqueness rule.
            await Assert.ThrowsAsync<TESSALinkException>(() => _host.Service<IAssetDomainService>().CreateNew(_host.TenantId, new IAsset[] { draft }));
            // Only the seeded asset is stored after both refusals.
            Assert.Single(await _host.Repository<Asset>().GetAll(_host.TenantId));
        }

        [Fact]
        public async Task LocationHoldingAssetsOrChildrenIsNotDeletedAndNamesAreUniqueUnderAParent()
        {
            await Seed.Basics(_host);
            var locations = _host.Service<ILocationDomainService>();
            // A bay is created under the yard, and the seeded asset is moved into it through the
            // repository.
            var bay = (Location)await locations.CreateNew(_host.TenantId, Location.CreateNew(_host.TenantId, "Bay", "location::yard"));
            var asset = await Seed.Asset(_host, "L-1");
            asset.SetLocationId(bay.Id);
            await _host.Repository<Asset>().Update(_host.TenantId, asset.Id, asset);

            // " bay " clashes with "Bay" under the same parent once case and spaces are ignored.
            await Assert.ThrowsAsync<TESSALinkException>(() => locations.CreateNew(_host.TenantId, Location.CreateNew(_host.TenantId, " bay ", "location::yard")));
            // The bay holds an asset, so it cannot be removed.
            await Assert.ThrowsAsync<TESSALinkException>(() => locations.RemoveById(_host.TenantId, bay.Id));
            // The yard holds the bay as a child, so it cannot be removed.
            await Assert.ThrowsAsync<TESSALinkException>(() => locations.RemoveById(_host.TenantId, "location::yard"));
            // Both locations are still there after the refusals.
            Assert.Equal(2, (await locations.GetAll(_host.TenantId)).Length);
        }

        [Fact]
        public async Task AssetMustBeOutToBeCheckedInAndInToBeCheckedOut()
        {
            await Seed.Basics(_host);
            var asset = await Seed.Asset(_host, "K-1");
            var service = _host.Service<IAssetCheckInOutDomainService>();
            var user = IdNameValueObject.CreateNew("user::ivy", "Ivy Inspector");

            // Checking in the freshly seeded asset is refused because it is not checked out.
            await Assert.ThrowsAsync<TESSALinkException>(() => service.CreateNew(_host.TenantId, AssetCheckInOut.CreateNew(_host.TenantId, asset.Id, user, DateTime.UtcNow, AssetCheckOperationType.CheckIn, user)));
            // The array overload takes the asset ids separately from the check record and checks
            // the asset out.
            await service.CreateNew(_host.TenantId, new[] { asset.Id }, AssetCheckInOut.CreateNew(_host.TenantId, "id", user, DateTime.UtcNow, AssetCheckOperationType.CheckOut, user));
            // A second check-out of an asset that is already out is refused.
            await Assert.ThrowsAsync<TESSALinkException>(() => service.CreateNew(_host.TenantId, AssetCheckInOut.CreateNew(_host.TenantId, asset.Id, user, DateTime.UtcNow, AssetCheckOperationType.CheckOut, user)));
            // Only the one successful check-out was stored.
            Assert.Single(await service.GetByAssetId(_host.TenantId, asset.Id));
        }

        [Fact]
        public async Task HoseStringThatNeverRanCannotBeStopped()
        {
            await Seed.Basics(_host);
            var timer = _host.Service<IHoseSTSTimerDomainService>();
            // The string is created on the seeded yard and is never started.
            var hoseString = (HoseString)await timer.GetOrCreateByLocationId(_host.TenantId, "location::yard");

            // Stopping a string that never ran throws.
            await Assert.ThrowsAsync<TESSALinkException>(() => timer.Stop(_host.TenantId, hoseString.Id));
        }
    }
}

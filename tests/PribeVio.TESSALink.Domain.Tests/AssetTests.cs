/*
 * Exercises `IAssetDomainService` and `IAssetMoveDomainService` against a fresh `DomainHost` for
 * each test. The tests cover creating and editing an asset, reading its location history, refusing
 * reads of another tenant's assets, spreading a head office's schedule edit into branches,
 * deleting an asset and moving one to a branch. Several tests make the host tenant a head office
 * by rewriting its "branches" list through JSON and adding branch tenant records. `AssetOf` stores
 * assets straight through the repository, skipping the domain service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class AssetTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private IAssetDomainService Assets => _host.Service<IAssetDomainService>();

        /// <summary>
        /// Create one asset (wizard), find it by number, add a barcode and a schedule from the mass
        /// actions, then move it: the location history keeps where it was.
        /// </summary>
        [Fact]
        public async Task CreatedAssetIsFoundByNumberTakesEditedPropertiesAndRemembersItsOldLocation()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            // The test relies on `Seed.Basics` having stored "location::yard", named "Yard" as the
            // assertions below expect.
            var yard = await _host.Repository<Location>().FindById(_host.TenantId, "location::yard");
            // The coordinates are stored before the asset is created, so the created asset's
            // latitude of 29.7 can only come from this location.
            yard.SetCoordinates(29.7, -95.3);
            await _host.Repository<Location>().Update(_host.TenantId, yard.Id, yard);
            var shop = Location.CreateNew(_host.TenantId, "Shop");
            await _host.Repository<Location>().Add(_host.TenantId, shop);

            var draft = Asset.CreateNew(_host.TenantId).SetNumber("P-100").SetSerialNumber("SER-77").SetOwnerId(_host.TenantId).SetLocationId(yard.Id);
            // `CreateNew` returns the asset with `Location` and `Latitude` filled in from the
            // location id alone.
            var created = (Asset)await Assets.CreateNew(_host.TenantId, draft);

            Assert.Equal("Yard", created.Location.Name);
            Assert.Equal(29.7, created.Latitude);
            // Searches by serial number with the extra filters left null; exactly one asset must
            // match.
            var found = Assert.Single(await Assets.SearchByNumberOrSerialNumber(_host.TenantId, "SER-77", null, null));
            Assert.Equal(created.Id, ((Asset)found).Id);

            // The barcode and six-month schedule are set in one edit, and the move in a separate
            // one that follows.
            await Assets.EditProperties(_host.TenantId, new BasicAssetProperties
            {
                Barcode = "BC-9",
                Schedules = new[] { new AssetSchedule { TemplateId = template.Id, Frequency = new Interval { Type = IntervalType.Month, Unit = 6 }, TenantId = _host.TenantId } }
            }, new[] { created.Id });
            await Assets.EditProperties(_host.TenantId, new BasicAssetProperties { LocationId = shop.Id, OwnerId = _host.TenantId }, new[] { created.Id });

            var stored = await _host.Repository<Asset>().FindById(_host.TenantId, created.Id);
            Assert.Equal("BC-9", stored.Barcode);
            Assert.Equal(template.Id, Assert.Single(stored.Schedules).TemplateId);
            Assert.Equal(shop.Id, stored.LocationId);
            // `Assert.Single` means only the move wrote history. The first edit, which changed no
            // location, added none, and the entry records "Yard" as the place left.
            var history = Assert.Single(await _host.Repository<AssetLocationHistory>().GetAll(_host.TenantId));
            Assert.Equal(created.Id, history.AssetId);
            Assert.Equal("Yard", history.LocationName);
        }

        /// <summary>
        /// Defaults to the seeded yard location; `parent` is optional, and null means a top-level
        /// asset.
        /// </summary>
        private async Task<Asset> AssetOf(string tenantId, string number, Asset parent = null, string locationId = "location::yard")
        {
            var asset = Asset.CreateNew(tenantId).SetNumber(number).SetOwnerId(tenantId).SetLocationId(locationId).SetParent(parent);
            await _host.Repository<Asset>().Add(tenantId, asset);
            return asset;
        }

        /// <summary>
        /// Another tenant's asset, its parent and children, its components, and reads naming that
        /// tenant are refused; the user's own asset's relationship still comes back.
        /// </summary>
        [Fact]
        public async Task AnotherTenantsAssetsAreRefused()
        {
            await Seed.Basics(_host);
            await _host.SyncedBefore("tenant::t9");
            var mine = await AssetOf(_host.TenantId, "M-1");
            await AssetOf(_host.TenantId, "M-2", mine);
            var theirs = await AssetOf("tenant::t9", "F-1");
            var theirChild = await AssetOf("tenant::t9", "F-2", theirs);
            // The component is built through JSON to set its "parentContainerId" to the rival
            // asset before it is stored as an `Asset`.
            var component = Newtonsoft.Json.Linq.JObject.FromObject(Asset.CreateNew("tenant::t9").SetNumber("F-3").SetOwnerId("tenant::t9"));
            component["parentContainerId"] = theirs.Id;
            await _host.Repository<Asset>().Add("tenant::t9", component.ToObject<Asset>());

            // The host's own asset still returns its single child M-2.
            Assert.Equal("M-2", Assert.Single(await Assets.GetRelationship(_host.TenantId, mine.Id)).Number);
            // The rival's child, asked for under the host tenant, must raise `TESSALinkException`.
            await Assert.ThrowsAsync<TESSALinkException>(() => Assets.GetRelationship(_host.TenantId, theirChild.Id, false, false));
            await Assert.ThrowsAsync<TESSALinkException>(() => Assets.GetComponentsById(_host.TenantId, theirs.Id));
            // Naming the other tenant outright in `GetByIds` is refused as well.
            await Assert.ThrowsAsync<TESSALinkException>(() => Assets.GetByIds("tenant::t9", new[] { theirs.Id }));
        }

        /// <summary>
        /// A head office edits the schedules of assets in two of its branches at once: each asset
        /// gets the schedule in its own branch, with the template distributed to that branch.
        /// </summary>
        [Fact]
        public async Task EditedSchedulesOfAssetsInTwoBranchesEachBelongToTheirBranch()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            var branchIds = new[] { "tenant::t2", "tenant::t3" };
            await _host.SyncedBefore(branchIds);
            var head = Newtonsoft.Json.Linq.JObject.FromObject(await _host.Repository<Tenant>().FindById(null, _host.TenantId));
            head["branches"] = Newtonsoft.Json.Linq.JArray.FromObject(branchIds);
            await _host.Repository<Tenant>().Update(_host.TenantId, _host.TenantId, head.ToObject<Tenant>());
            foreach (var branchId in branchIds)
            {
                var branch = Tenant.CreateNew("Branch " + branchId);
                branch.Id = branchId;
                await _host.Repository<Tenant>().Add(branchId, branch);
                var yard = Location.CreateNew(branchId, "Yard");
                // Each branch gets a fixed location id so `AssetOf` can place an asset there.
                yard.Id = "location::" + branchId;
                await _host.Repository<Location>().Add(branchId, yard);
            }
            var first = await AssetOf(branchIds[0], "B-1", null, "location::" + branchIds[0]);
            var second = await AssetOf(branchIds[1], "B-2", null, "location::" + branchIds[1]);

            // The call runs as the head office with a schedule naming the head office, and it
            // targets assets stored in two different branches.
            await Assets.EditProperties(_host.TenantId, new BasicAssetProperties
            {
                Schedules = new[] { new AssetSchedule { TemplateId = template.Id, Frequency = new Interval { Type = IntervalType.Month, Unit = 6 }, TenantId = _host.TenantId } }
            }, new[] { first.Id, second.Id });

            foreach (var branchId in branchIds)
            {
                var stored = Assert.Single(await _host.Repository<Asset>().Find(branchId, x => x.TenantId == branchId));
                var schedule = Assert.Single(stored.Schedules);
                Assert.Equal(branchId, schedule.TenantId);
                // Reads the schedule's template with `Tenant.Any` and requires it to belong to the
                // branch, so each schedule points at a copy distributed to that branch.
                Assert.Equal(branchId, (await _host.Repository<Model.FormTemplates.FormTemplate>().FindById(Tenant.Any, schedule.TemplateId)).TenantId);
            }
        }

        /// <summary>
        /// An asset deleted by tenant, then id, as the interface and the asset move pass them, is gone.
        /// </summary>
        [Fact]
        public async Task AssetWithoutDependentRecordsIsDeleted()
        {
            await Seed.Basics(_host);
            var asset = await AssetOf(_host.TenantId, "D-1");

            await Assets.RemoveById(_host.TenantId, asset.Id);

            Assert.Empty(await _host.Repository<Asset>().Find(_host.TenantId, x => x.Number == "D-1"));
        }

        /// <summary>
        /// An asset moved to a branch as its new owner with no target location named (dependencies
        /// created on the target): it lands in a location of its own location's name, made for the
        /// branch.
        /// </summary>
        [Fact]
        public async Task AssetMovedToANewOwnerWithoutATargetLocationTakesALocationOfTheSameName()
        {
            await Seed.Basics(_host);
            var branchId = "tenant::t2";
            await _host.SyncedBefore(branchId);
            var head = Newtonsoft.Json.Linq.JObject.FromObject(await _host.Repository<Tenant>().FindById(null, _host.TenantId));
            head["branches"] = Newtonsoft.Json.Linq.JArray.FromObject(new[] { branchId });
            await _host.Repository<Tenant>().Update(_host.TenantId, _host.TenantId, head.ToObject<Tenant>());
            var branch = Tenant.CreateNew("Branch " + branchId);
            branch.Id = branchId;
            await _host.Repository<Tenant>().Add(branchId, branch);
            var asset = await AssetOf(_host.TenantId, "V-1");

            // No target location is given, so the move must create or choose one in the branch.
            await _host.Service<IAssetMoveDomainService>().MoveAssets(_host.TenantId, new AssetMoveData { AssetIds = new[] { asset.Id }, TargetTenantId = branchId, TargetOwnerId = branchId });

            var moved = Assert.Single(await _host.Repository<Asset>().Find(branchId, x => x.TenantId == branchId));
            var location = await _host.Repository<Location>().FindById(branchId, moved.LocationId);
            // Comparing a tuple checks in one assertion that the location has the old name and
            // belongs to the branch.
            Assert.Equal(("Yard", branchId), (location.Name, location.TenantId));
        }
    }
}

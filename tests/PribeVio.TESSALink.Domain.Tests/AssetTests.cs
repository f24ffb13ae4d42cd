using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.Locations;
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
            var yard = await _host.Repository<Location>().FindById(_host.TenantId, "location::yard");
            // The coordinates must be stored before the asset is created: the created asset takes
            // its latitude and location name from the stored location.
            yard.SetCoordinates(29.7, -95.3);
            await _host.Repository<Location>().Update(_host.TenantId, yard.Id, yard);
            var shop = Location.CreateNew(_host.TenantId, "Shop");
            await _host.Repository<Location>().Add(_host.TenantId, shop);

            var draft = Asset.CreateNew(_host.TenantId).SetNumber("P-100").SetSerialNumber("SER-77").SetOwnerId(_host.TenantId).SetLocationId(yard.Id);
            // CreateNew returns the asset with Location already resolved, which is why the yard's
            // name and latitude can be read from it straight away.
            var created = (Asset)await Assets.CreateNew(_host.TenantId, draft);

            Assert.Equal("Yard", created.Location.Name);
            Assert.Equal(29.7, created.Latitude);
            // The term given is the serial number, not the asset number, and it still finds the
            // asset.
            var found = Assert.Single(await Assets.SearchByNumberOrSerialNumber(_host.TenantId, "SER-77", null, null));
            Assert.Equal(created.Id, ((Asset)found).Id);

            await Assets.EditProperties(_host.TenantId, new BasicAssetProperties
            {
                Barcode = "BC-9",
                Schedules = new[] { new AssetSchedule { TemplateId = template.Id, Frequency = new Interval { Type = IntervalType.Month, Unit = 6 }, TenantId = _host.TenantId } }
            }, new[] { created.Id });
            // This second edit sets only location and owner. The stored asset keeps the barcode
            // and schedule from the first edit, so properties left out of an edit are not cleared.
            await Assets.EditProperties(_host.TenantId, new BasicAssetProperties { LocationId = shop.Id, OwnerId = _host.TenantId }, new[] { created.Id });

            var stored = await _host.Repository<Asset>().FindById(_host.TenantId, created.Id);
            Assert.Equal("BC-9", stored.Barcode);
            Assert.Equal(template.Id, Assert.Single(stored.Schedules).TemplateId);
            Assert.Equal(shop.Id, stored.LocationId);
            // Exactly one history entry exists after creation and both edits. It holds the
            // location the asset left, by name.
            var history = Assert.Single(await _host.Repository<AssetLocationHistory>().GetAll(_host.TenantId));
            Assert.Equal(created.Id, history.AssetId);
            Assert.Equal("Yard", history.LocationName);
        }
    }
}

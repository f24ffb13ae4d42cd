using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.WorkOrders;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class FracLogTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Frac log: open a work order by its number and add a pallet of irons. Each item becomes
        /// an asset of the work order's customer at its location (an existing asset is reused), and
        /// the pallet is listed under the work order with its items linked to those assets.
        /// </summary>
        [Fact]
        public async Task PalletAddedToAWorkOrderLinksEachItemToAnAssetAtTheWorkOrdersLocation()
        {
            await Seed.Basics(_host);
            var existing = await Seed.Asset(_host, "IRON-1");
            var workOrders = _host.Service<IWorkOrderDomainService>();
            var pallets = _host.Service<IPalletDomainService>();
            await workOrders.CreateNew(_host.TenantId, WorkOrder.CreateNew(_host.TenantId, _host.TenantId, "location::yard", "WO-300", 2, "UT-9", null, null, "Blue"));

            var workOrder = (WorkOrder)await workOrders.GetByNumber(_host.TenantId, " wo-300 ");
            Assert.Equal("Yard", workOrder.Location.Name);
            var items = new[]
            {
                new PalletItem { SerialNumber = "SN-IRON-1", Description = "Swivel" },
                new PalletItem { SerialNumber = "IRON-2", Description = "Plug valve" }
            };
            var user = IdNameValueObject.CreateNew("user::ivy", "inspector@example.com");
            await pallets.CreateNew(_host.TenantId, Pallet.CreateNew(_host.TenantId, workOrder.Number, 1, items, user, workOrder.Id, PalletStatusType.InProgress, null, DateTime.UtcNow, null, workOrder.Level));

            var pallet = Assert.Single(await pallets.GetByWorkOrder(_host.TenantId, workOrder.Id));
            Assert.Equal("WO-300", pallet.WorkOrderNumber);
            Assert.Equal(existing.Id, pallet.Items[0].AssetId);
            var created = await _host.Repository<Asset>().FindById(_host.TenantId, pallet.Items[1].AssetId);
            Assert.Equal("IRON-2", created.Number);
            Assert.Equal("location::yard", created.LocationId);
            Assert.Equal(2, (await _host.Repository<Asset>().GetAll(_host.TenantId)).Length);
            Assert.Single(await pallets.GetByUser(_host.TenantId, "inspector@example.com"));
        }
    }
}

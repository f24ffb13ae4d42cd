/*
 * Checks that a pallet keeps an item whose visual inspection failed together with six empty UT
 * readings. A work order is created and read back by number, and an empty pallet is created for
 * it. The item is added afterwards through Update, and the pallet is then read back to check the
 * saved item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.WorkOrders;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class FracLogPalletTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// An item whose visual inspection failed has no UT readings: the pallet is saved with its
        /// six empty readings in their places.
        /// </summary>
        [Fact]
        public async Task PalletWithAFailedVisualItemIsSavedWithItsEmptyReadings()
        {
            await Seed.Basics(_host);
            var workOrders = _host.Service<IWorkOrderDomainService>();
            var pallets = _host.Service<IPalletDomainService>();
            // The number "WO-301" is what GetByNumber looks up on the next line.
            await workOrders.CreateNew(_host.TenantId, WorkOrder.CreateNew(_host.TenantId, _host.TenantId, "location::yard", "WO-301", 1, "UT-9", null, null, "Blue"));
            var workOrder = (WorkOrder)await workOrders.GetByNumber(_host.TenantId, "WO-301");
            var user = IdNameValueObject.CreateNew("user::ivy", "inspector@example.com");
            // The pallet starts with no items, so the item below reaches storage only through
            // Update.
            var pallet = (Pallet)await pallets.CreateNew(_host.TenantId, Pallet.CreateNew(_host.TenantId, workOrder.Number, 1, new PalletItem[0], user, workOrder.Id, PalletStatusType.InProgress, null, DateTime.UtcNow, null, 1));

            // new double?[6] gives six readings that are all null.
            var item = new PalletItem { Level = 1, WallThicknessForm = new WallThicknessForm { UTValues = new double?[6] } };
            // VisualInspectionForm is used without being assigned, so a new PalletItem is expected
            // to already hold one.
            item.VisualInspectionForm.Status = FormStatus.Fail;
            item.VisualInspectionForm.Comments = "Corrosion";
            pallet.Items = new[] { item };
            await pallets.Update(_host.TenantId, pallet.Id, pallet);

            var saved = Assert.Single(((Pallet)await pallets.GetById(_host.TenantId, pallet.Id)).Items);
            Assert.Equal(FormStatus.Fail, saved.VisualInspectionForm.Status);
            // A length of six with every value null shows that the empty readings were kept in
            // place rather than dropped.
            Assert.Equal(6, saved.WallThicknessForm.UTValues.Length);
            Assert.All(saved.WallThicknessForm.UTValues, x => Assert.Null(x));
        }
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.ReorderContacts;
using PribeVio.TESSALink.Model.Reorders;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class CheckInOutAndReorderTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private static readonly IdNameValueObject Ivy = IdNameValueObject.CreateNew("user::ivy", "Ivy Inspector");

        private static readonly IdNameValueObject Bob = IdNameValueObject.CreateNew("user::bob", "Bob Rigger");

        /// <summary>
        /// Check an asset out to Bob and back in: the check-in keeps who had it, and the latest
        /// operation per asset is what the screen shows.
        /// </summary>
        [Fact]
        public async Task AssetCheckedOutToAUserIsCheckedBackInUnderThatUser()
        {
            await Seed.Basics(_host);
            var asset = await Seed.Asset(_host, "C-1");
            var other = await Seed.Asset(_host, "C-2");
            var service = _host.Service<IAssetCheckInOutDomainService>();

            await service.CreateNew(_host.TenantId, AssetCheckInOut.CreateNew(_host.TenantId, asset.Id, Ivy, DateTime.UtcNow, AssetCheckOperationType.CheckOut, Bob));
            var checkedOut = Assert.Single(await service.GetLatestByAsset(_host.TenantId, new[] { asset.Id }));
            Assert.Equal(AssetCheckOperationType.CheckOut, checkedOut.OperationType);

            // The local store keeps operation dates to the second: check in within the next one.
            await Task.Delay(1000 - DateTime.UtcNow.Millisecond);
            await service.CreateNew(_host.TenantId, AssetCheckInOut.CreateNew(_host.TenantId, asset.Id, Ivy, DateTime.UtcNow, AssetCheckOperationType.CheckIn, Ivy));

            var latest = await service.GetLatestByAsset(_host.TenantId, new[] { asset.Id, other.Id }, true);
            var mine = latest.Single(x => x.AssetId == asset.Id);
            Assert.Equal(AssetCheckOperationType.CheckIn, mine.OperationType);
            Assert.Equal(Bob.Id, mine.CheckedBy.Id);
            Assert.Equal(AssetCheckOperationType.CheckIn, latest.Single(x => x.AssetId == other.Id).OperationType);
            Assert.Equal(2, (await service.GetByAssetId(_host.TenantId, asset.Id)).Length);
        }

        /// <summary>
        /// Request a reorder for the selected assets: one reorder per asset, none repeated when the
        /// same order number is asked again, listed with its asset and contact.
        /// </summary>
        [Fact]
        public async Task ReorderForSelectedAssetsIsStoredOncePerAssetAndListedWithAssetAndContact()
        {
            await Seed.Basics(_host);
            var first = await Seed.Asset(_host, "R-1");
            var second = await Seed.Asset(_host, "R-2");
            var contact = ReorderContact.CreateNew(_host.TenantId, "Supplier", "parts@example.com", "Pat", "Parts");
            await _host.Repository<ReorderContact>().Add(_host.TenantId, contact);
            var service = _host.Service<IReorderDomainService>();

            var reorder = Reorder.CreateNew(_host.TenantId, first.Id, contact.Id, false, "Two slings", "PO-55", 2, ReorderSentReceivedType.Sent, ReorderStatusType.Unread, null, false);
            await service.CreateNew(_host.TenantId, new[] { first.Id }, reorder);
            await service.CreateNew(_host.TenantId, new[] { first.Id, second.Id }, reorder);

            var all = await service.GetAll(_host.TenantId);
            Assert.Equal(new[] { "R-1", "R-2" }, all.Cast<Reorder>().Select(x => x.Asset.Number).OrderBy(x => x));
            Assert.All(all.Cast<Reorder>(), x => Assert.Equal("parts@example.com", x.Contact.Name));
            Assert.All(all, x => Assert.Equal("PO-55", x.OrderNumber));
        }
    }
}

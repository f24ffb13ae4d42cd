using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tenants;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class SynchronizationTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Sync's change reporting: an asset's state from before a move (as JSON, the way the sync
        /// client passes it on) is recorded as a removal for the tenant that holds it and for the
        /// customer that owned it, so their devices drop what they may no longer see.
        /// </summary>
        [Fact]
        public async Task AssetBeforeAMoveIsReportedAsARemovalToItsTenantAndToItsFormerOwner()
        {
            await Seed.Basics(_host);
            var customer = Tenant.CreateNew("Delta Drilling");
            customer.Id = "tenant::c1";
            customer.AddParentTenant(_host.TenantId);
            await _host.SyncedBefore(customer.Id);
            await _host.Repository<Tenant>().Add(customer.Id, customer);
            var asset = await Seed.Asset(_host, "S-1");
            asset.SetOwnerId(customer.Id);
            await _host.Repository<Asset>().Update(_host.TenantId, asset.Id, asset);
            var before = JObject.FromObject(await _host.Repository<Asset>().FindById(_host.TenantId, asset.Id));

            await _host.Get<ISynchronizationDomainService>().ReportChangeOnMetadata(_host.TenantId, asset.Id, before);

            var client = (ClientSynchronizationDomainService)_host.Get<PribeVio.Ignite.Domain.Synchronization.ISynchronizationDomainService>();
            var tenantRevisions = (await client.ClientDiff(_host.TenantId)).SelectMany(x => x.DocumentRevisions).ToArray();
            // Every tenant that could see the asset before the move gets its removal last; the
            // asset's new state is synchronized after.
            var held = tenantRevisions.Last(x => x.DocumentId == asset.Id);
            Assert.Equal(true, held.Metadata["remove"]);
            Assert.Contains(tenantRevisions, x => x.DocumentId == "location::yard");
            var ownerRevisions = (await client.ClientDiff(customer.Id)).SelectMany(x => x.DocumentRevisions).ToArray();
            var removed = ownerRevisions.Single(x => x.DocumentId == asset.Id);
            Assert.Equal(true, removed.Metadata["remove"]);
            Assert.Equal(customer.Id, removed.Metadata["ownerId"]);
        }

        /// <summary>
        /// Sync of a saved form that is on no asset: the form's change (its form type) is put on
        /// the tenant's branch after the form's own version.
        /// </summary>
        [Fact]
        public async Task FormWithoutAnAssetIsSynchronizedWithItsFormType()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            var form = (Form)await _host.Service<IFormDomainService>().CreateFromTemplate(_host.TenantId, template.Id);
            await _host.Repository<Form>().Add(_host.TenantId, form);

            await _host.Get<ISynchronizationDomainService>().Synchronize(_host.TenantId, form.Id, form);

            var client = (ClientSynchronizationDomainService)_host.Get<PribeVio.Ignite.Domain.Synchronization.ISynchronizationDomainService>();
            var last = (await client.ClientDiff(_host.TenantId)).Last();
            Assert.Equal("formType::inspection", Assert.Single(last.DocumentRevisions).DocumentId);
        }
    }
}

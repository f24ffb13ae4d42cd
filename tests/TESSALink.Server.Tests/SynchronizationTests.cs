using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// An offline profile's synchronization (PribeVio.TESSALink.Mobile SyncViewModel): the sync client (PribeVio.TESSALink.ViewModels over PribeVio.Ignite.Synchronization.Client)
    /// pulls the tenant's data into the local database, and a change made offline through the
    /// local domain services is pushed and arrives on the server.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class SynchronizationTests
    {
        private readonly Backend _backend;

        public SynchronizationTests(Backend backend)
        {
            _backend = backend;
        }

        private Task<bool> Synchronize()
        {
            // The default scope of a profile: the user's own tenant, with the metadata documents.
            var options = new SelectiveSynchronizationOptions { IncludeMetadataDocuments = true };
            options.TextFieldFilters.Add(new SelectiveSynchronizationParameter("ownerId", new List<object> { _backend.User.TenantId }));
            var client = _backend.Device.GetRequiredService<IClientSynchronizationDomainService>();
            return client.Synchronize(_backend.User.TenantId, null, options, null, new SynchronizationBranchOptions(_backend.User.TenantId, SynchronizationOperation.PullAndPush));
        }

        [Fact]
        public async Task The_first_synchronization_pulls_the_tenants_assets_and_an_offline_edit_is_pushed()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);

            await Synchronize();
            var local = _backend.Local<IAssetDomainService>();
            var pulled = await local.GetById(Backend.Tenant, "asset::hose-0001");

            Assert.Equal("SN-88001", pulled.SerialNumber);

            var edited = (Asset)pulled;
            edited.Description = "Cover replaced offline";
            await local.Update(Backend.Tenant, edited.Id, edited);
            await Synchronize();
            var onServer = await _backend.Connected<IAssetDomainService>().GetById(Backend.Tenant, "asset::hose-0001");

            Assert.Equal("Cover replaced offline", onServer.Description);
        }
    }
}

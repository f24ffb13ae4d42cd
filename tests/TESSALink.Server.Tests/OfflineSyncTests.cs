/*
 * Checks that data changed or created online reaches the device's local store after a selective
 * pull-and-push synchronization filtered on ownerId. SynchronizeOwners sets up options that
 * include metadata documents and one ownerId text filter, then calls the device's client
 * synchronization service. Each test signs in first, because the synchronization uses the
 * signed-in user's tenant, and afterwards reads the result through local services.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.WorkOrders;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// What an offline device holds after synchronizing by owner, as the sync options choose them:
    /// a customer's work order and a workflow started online.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class OfflineSyncTests
    {
        private const string Customer = "tenant::6b1f0c2a-1a11-4c5e-9a10-000000000003";

        private readonly Backend _backend;

        public OfflineSyncTests(Backend backend)
        {
            _backend = backend;
        }

        private async Task SignedIn()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
        }

        private async Task SynchronizeOwners(params object[] ownerIds)
        {
            var options = new SelectiveSynchronizationOptions { IncludeMetadataDocuments = true };
            options.TextFieldFilters.Add(new SelectiveSynchronizationParameter("ownerId", ownerIds.ToList()));
            var client = _backend.Device.GetRequiredService<IClientSynchronizationDomainService>();
            // Tenant and branch both come from the signed-in user, so SignedIn must run before
            // this.
            await client.Synchronize(_backend.User.TenantId, null, options, null, new SynchronizationBranchOptions(_backend.User.TenantId, SynchronizationOperation.PullAndPush));
        }

        [Fact]
        public async Task A_work_order_reaches_a_device_that_synchronizes_its_customer()
        {
            await SignedIn();
            var online = _backend.Connected<IWorkOrderDomainService>();
            var workOrder = (WorkOrder)await online.GetByNumber(Backend.Tenant, "WO-5001");
            // A random suffix makes the value differ from earlier runs, so a match on the device
            // shows that this synchronization delivered it.
            workOrder.UTScannerSerial = "UT-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            await online.Update(Backend.Tenant, workOrder.Id, workOrder);

            // The filter names the customer's tenant as owner, not the signed-in tenant.
            await SynchronizeOwners(Customer);

            // Read as an offline session does (the work order's location from the local store too).
            var mode = _backend.Device.GetRequiredService<IApplicationMode>();
            // Offline mode sends reads to the local store; the finally block switches back so
            // later tests on the shared backend are not left offline.
            mode.SetOfflineMode();
            try
            {
                var local = await _backend.Local<IWorkOrderDomainService>().GetByNumber(Backend.Tenant, "WO-5001");
                Assert.Equal(workOrder.UTScannerSerial, local.UTScannerSerial);
            }
            finally
            {
                mode.SetOnlineMode();
            }
        }

        [Fact]
        public async Task A_workflow_started_online_reaches_a_device_that_synchronizes_the_assets_owner()
        {
            await SignedIn();
            // The result is cast to DomainEntity only to read its Id for the check below.
            var started = (DomainEntity)await _backend.Connected<IWorkflowDomainService>().GetOrCreateInProgress(Backend.Tenant, "asset::hose-0005", "workflowTemplate::hose-recert-0002", null);

            // Here the owner filter is the signed-in tenant, which is the asset's owner.
            await SynchronizeOwners(Backend.Tenant);

            var local = await _backend.Local<IWorkflowDomainService>().GetInProgressByAssetIds(Backend.Tenant, "asset::hose-0005");
            // Contains is used with a match on id because other in-progress workflows may exist
            // for the same asset.
            Assert.Contains(local, x => ((DomainEntity)x).Id == started.Id);
        }
    }
}

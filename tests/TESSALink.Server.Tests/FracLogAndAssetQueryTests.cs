/*
 * Runs against a shared backend fixture: each test signs in as a fixture user and calls the app's
 * HTTP domain services through the backend. It covers reading a work order with its named customer
 * and location, and the lead's frac log scope. It also covers two asset projections: one joined to
 * form order numbers and one to the last check-in/out operation. Some tests first write forms or
 * check records and then query them, so data persists across the collection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.WorkOrders;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// The frac log's work order and supervisor, and the online asset searches whose queries join
    /// assets to forms or to check-in/out records, through the app's HTTP domain services.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class FracLogAndAssetQueryTests
    {
        /// <summary>
        /// Shared by all tests in the collection; its User is overwritten by each sign-in.
        /// </summary>
        private readonly Backend _backend;

        public FracLogAndAssetQueryTests(Backend backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// Signs in and copies the result onto the backend's user, which is the identity the
        /// connected services use. The default is the technician.
        /// </summary>
        private async Task SignedIn(string email = "tech@tessalink.test", string password = "Tech!2024")
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, email, password), _backend.User);
        }

        /// <summary>
        /// One And condition on the given property, asking for the first page of up to 251 results.
        /// </summary>
        private static SearchCriteria<AssetProjection> Criteria(string propertyName, SearchCriteriaOperation operation, object value)
        {
            var searchCriteria = SearchCriteria<AssetProjection>.CreateNew();
            searchCriteria.AddItem(propertyName, operation, value, null, SearchCriteriaCondition.And, true);
            searchCriteria.PageSize = 251;
            searchCriteria.PageNumber = 1;
            return searchCriteria;
        }

        [Fact]
        public async Task A_work_order_is_read_with_its_customer_and_location()
        {
            await SignedIn();

            var workOrder = (WorkOrder)await _backend.Connected<IWorkOrderDomainService>().GetByNumber(Backend.Tenant, "WO-5001");

            Assert.Equal("tenant::6b1f0c2a-1a11-4c5e-9a10-000000000003", workOrder.Customer.Id);
            Assert.False(string.IsNullOrEmpty(workOrder.Customer.Name));
            Assert.Equal("Rig 7", workOrder.Location.Name);
        }

        [Fact]
        public async Task The_lead_signs_in_as_frac_log_supervisor()
        {
            await SignedIn("lead@tessalink.test", "Lead!2024");
            // The lead may have switched to the branch before: the frac log is the main tenant's.
            await _backend.Connected<IUserDomainService>().SwitchIdentity(_backend.User.AuthenticationProviderId, Backend.Tenant);
            await SignedIn("lead@tessalink.test", "Lead!2024");

            Assert.True(_backend.User.HasScope("admin-frac-log"));
        }

        /// <summary>
        /// Search by work order online: the assets whose forms carry the order.
        /// </summary>
        [Fact]
        public async Task Searching_by_work_order_finds_the_assets_whose_forms_carry_it()
        {
            await SignedIn();
            var forms = _backend.Connected<IFormDomainService>();
            // Creates a form from the visual template, sets its order and files it as completed
            // for two hose assets.
            var filled = (Form)await forms.CreateFromTemplate(Backend.Tenant, "formTemplate::visual-0001");
            filled.SetOrder("WO-7007");
            await forms.FillForms(Backend.Tenant, FormStatus.Completed, new[] { "asset::hose-0007", "asset::hose-0008" }, filled);

            // "form.order" makes the asset query join to forms and match the order text.
            var found = await _backend.Connected<IAssetDomainService>().Project(Backend.Tenant, Criteria("form.order", SearchCriteriaOperation.Contains, "WO-7007"));

            // Sorted so that the order of the results does not matter.
            Assert.Equal(new[] { "H-1007", "H-1008" }, found.Select(x => x.Number).OrderBy(x => x));
        }

        /// <summary>
        /// The "Checked Out" filter online: assets whose last operation is a check-out.
        /// </summary>
        [Fact]
        public async Task The_checked_out_filter_finds_the_assets_last_checked_out()
        {
            await SignedIn();
            var checks = _backend.Connected<IAssetCheckInOutDomainService>();
            var tina = IdNameValueObject.CreateNew("user::tech-001", "Tina Tech");
            // hose-0004 is only checked out; valve-0003 is checked out and then checked back in.
            await checks.CreateNew(Backend.Tenant, AssetCheckInOut.CreateNew(Backend.Tenant, "asset::hose-0004", tina, DateTime.UtcNow, AssetCheckOperationType.CheckOut, tina));
            await checks.CreateNew(Backend.Tenant, AssetCheckInOut.CreateNew(Backend.Tenant, "asset::valve-0003", tina, DateTime.UtcNow, AssetCheckOperationType.CheckOut, tina));
            // Operation dates are kept to the second: the check-in comes in the next one.
            await Task.Delay(1000 - DateTime.UtcNow.Millisecond);
            await checks.CreateNew(Backend.Tenant, AssetCheckInOut.CreateNew(Backend.Tenant, "asset::valve-0003", tina, DateTime.UtcNow, AssetCheckOperationType.CheckIn, tina));

            // Matches assets whose latest check record is a check-out.
            var found = await _backend.Connected<IAssetDomainService>().Project(Backend.Tenant, Criteria("assetCheckInOut.operationType", SearchCriteriaOperation.Equal, AssetCheckOperationType.CheckOut));

            // Contains rather than an exact list, since other records in the shared backend may
            // also match.
            Assert.Contains("H-1003", found.Select(x => x.Number));
            Assert.DoesNotContain("V-2001", found.Select(x => x.Number));
        }
    }
}

/*
 * Checks that assets read through the connected asset service come back complete: a search by
 * number returns the staged location, an added attribute keeps its name after saving and
 * reloading, and a branch's asset shows up only in a recursive search. Every test signs in first
 * and then calls the same shared backend.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// An asset read online through the app's HTTP domain services carries what the same read offline does.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class OnlineAssetTests
    {
        /// <summary>
        /// The xUnit collection injects this Backend, and every test class in BackendCollection
        /// shares the same one.
        /// </summary>
        private readonly Backend _backend;

        public OnlineAssetTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public async Task The_hose_timer_search_finds_a_staged_hose_at_its_location()
        {
            // Signs in, then copies the result into the backend's user before any service call.
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
            var searchCriteria = SearchCriteria<Asset>.CreateNew();
            searchCriteria.AddItem("number", SearchCriteriaOperation.Equal, "H-1007");

            // Single() throws unless exactly one asset matches, so this also checks that H-1007 is
            // unique.
            var found = (Asset)(await _backend.Connected<IAssetDomainService>().Search(Backend.Tenant, searchCriteria, true)).Single();

            Assert.Equal("location::staging-0004", found.LocationId);
        }

        [Fact]
        public async Task An_attribute_saved_online_is_named_when_saved_and_reopened()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
            var assets = _backend.Connected<IAssetDomainService>();
            var asset = (Asset)await assets.GetById(Backend.Tenant, "asset::hose-0006", true);
            asset.AddAttribute(new AssetAttribute { Attribute = await _backend.Connected<IAttributeDomainService>().GetById("attribute::pressure-0001"), Value = 5000 });

            // The name is checked both on the value Update returns and on a fresh GetById, so both
            // read paths must resolve it.
            var saved = (Asset)await assets.Update(Backend.Tenant, asset.Id, asset);
            var reopened = (Asset)await assets.GetById(Backend.Tenant, asset.Id, true);

            Assert.Equal("Working pressure", saved.Attributes.Single().Attribute.Name);
            Assert.Equal("Working pressure", reopened.Attributes.Single().Attribute.Name);
        }

        [Fact]
        public async Task A_non_recursive_search_leaves_out_the_assets_of_a_branch_that_the_recursive_one_finds()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
            var assets = _backend.Connected<IAssetDomainService>();
            // Format "N" gives hyphen-free hex, so a number such as "BR-3f9a1c" differs each run,
            // and leftover assets from earlier runs cannot break Single().
            string number = "BR-" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            await assets.CreateNew(Backend.Branch, Asset.CreateNew(Backend.Branch).SetNumber(number).SetSerialNumber("SN-BR").SetOwnerId(Backend.Branch).SetLocationId("location::north-yard-0004"));
            var searchCriteria = SearchCriteria<Asset>.CreateNew();
            searchCriteria.AddItem("number", SearchCriteriaOperation.Equal, number);

            // Both searches run from Backend.Tenant with the same criteria. Only the recursive
            // search reaches the asset created under Backend.Branch.
            var own = await assets.Search(Backend.Tenant, searchCriteria, true);
            var withBranches = await assets.Search(Backend.Tenant, searchCriteria, true, recursive: true);

            Assert.Empty(own);
            Assert.Equal(number, ((Asset)withBranches.Single()).Number);
        }
    }
}

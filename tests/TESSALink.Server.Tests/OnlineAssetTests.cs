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
        private readonly Backend _backend;

        public OnlineAssetTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public async Task The_hose_timer_search_finds_a_staged_hose_at_its_location()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
            var searchCriteria = SearchCriteria<Asset>.CreateNew();
            searchCriteria.AddItem("number", SearchCriteriaOperation.Equal, "H-1007");

            var found = (Asset)(await _backend.Connected<IAssetDomainService>().Search(Backend.Tenant, searchCriteria, true)).Single();

            Assert.Equal("location::staging-0004", found.LocationId);
        }
    }
}

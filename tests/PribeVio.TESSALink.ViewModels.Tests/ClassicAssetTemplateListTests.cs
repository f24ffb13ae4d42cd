/*
 * Checks that the classic asset template list, opened with no data yet, searches in the tenant
 * held by the shared main-contents context. The static MainContentsViewModel.Context is swapped
 * for a one-tenant list and restored in the finally block, so the change does not outlast the
 * test. The fake template service records the Search call so its tenant argument can be read back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.ViewModels.Assets;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using Xunit;

namespace PribeVio.TESSALink.ViewModels.Tests
{
    /// <summary>
    /// Classic menu Asset templates: opened for the first time (no rows yet), the list takes the
    /// user's own tenant as its context, so Search runs against it.
    /// </summary>
    public class ClassicAssetTemplateListTests
    {
        [Fact]
        public async Task A_first_search_runs_in_the_users_tenant()
        {
            var alerts = new List<string>();
            // The fake records each call with its arguments, which the test reads back through
            // CallsTo.
            var (templates, fake) = Fake<IAssetTemplateDomainService>.Create();
            var proxy = new ServiceProxy().Add(templates).Add(Fake<IFileDomainService>.Create().Service);
            var screen = new AssetTemplateListViewModel(Fakes.User("read:asset"), Fakes.Alerts(true, alerts), Fake<ICurrentSessionService>.Create().Service,
                proxy, Fake<IExceptionHandlerService>.Create().Service, Fake<ILoadingService>.Create().Service, Fake<INavigationService>.Create().Service, Fakes.Translation());
            var tenants = MainContentsViewModel.Context;
            MainContentsViewModel.Context = new ObservableCollection<IdNameValueObject> { IdNameValueObject.CreateNew("tenant::t1", "Acme") };
            try
            {
                // No data before Load is the first-open case this test is about.
                Assert.Null(screen.Data);

                screen.Load();
                screen.SearchCommand.Execute(null);

                // Search runs asynchronously after the command, so the test waits for the call
                // before reading its first argument, the tenant id.
                await Wait.Until(() => fake.CallsTo("Search").Any());
                Assert.Equal("tenant::t1", fake.CallsTo("Search").Single().Args[0]);
                // No alert means the search raised no message or error.
                Assert.Empty(alerts);
            }
            finally
            {
                MainContentsViewModel.Context = tenants;
            }
        }
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Mobile.Assets;
using PribeVio.TESSALink.Mobile.Controls;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Classic layout navigation by key (ViewNavigationService): a configured page is created, wrapped and
    /// pushed; back pops it.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class NavigationTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so the app is started again before each test.
        /// </summary>
        public NavigationTests() => MobileApp.Start();

        [Fact]
        public async Task A_configured_key_opens_its_page_and_back_returns()
        {
            var main = MobileApp.Show(null);
            var home = main.CurrentPage;
            // The key is the view type's name.
            App.NavigationService.Configure(nameof(AssetDetailView), typeof(AssetDetailView));

            MobileApp.OnMain(() => App.NavigationService.NavigateAsync(nameof(AssetDetailView), null));

            await Wait.Until(() => main.Navigation.NavigationStack.Count == 2);
            // Index 0 is the home page; index 1 is the wrapper that navigation pushed.
            var wrapper = (CustomNavigationPage)main.Navigation.NavigationStack[1];
            var details = (AssetDetailView)wrapper.CurrentPage;
            // BasePage puts the page's own content in its grid: the page is not blank.
            Assert.NotNull(details.Content);
            Assert.Contains(details.Content.LogicalChildren.OfType<Grid>().SelectMany(g => g.Children), x => x is Grid g && g.Children.Any());

            MobileApp.OnMain(() => App.NavigationService.GoBack());

            await Wait.Until(() => main.Navigation.NavigationStack.Count == 1);
            // Back returns to the same home page instance, not a new one.
            Assert.Same(home, main.CurrentPage);
        }

        [Fact]
        public void A_key_never_configured_is_refused()
        {
            MobileApp.Show(null);

            // GetResult rethrows the exception itself rather than an AggregateException, so the
            // exact type can be asserted.
            Assert.Throws<ArgumentException>(() => App.NavigationService.NavigateAsync("NoSuchView", null).GetAwaiter().GetResult());
        }
    }
}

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
    /// pushed; back pops it. The default layout's shell: the back button pops a page with no back command of its own.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class NavigationTests
    {
        public NavigationTests() => MobileApp.Start();

        [Fact]
        public async Task A_configured_key_opens_its_page_and_back_returns()
        {
            var main = MobileApp.Show(null);
            var home = main.CurrentPage;
            App.NavigationService.Configure(nameof(AssetDetailView), typeof(AssetDetailView));

            MobileApp.OnMain(() => App.NavigationService.NavigateAsync(nameof(AssetDetailView), null));

            await Wait.Until(() => main.Navigation.NavigationStack.Count == 2);
            var wrapper = (CustomNavigationPage)main.Navigation.NavigationStack[1];
            var details = (AssetDetailView)wrapper.CurrentPage;
            // BasePage puts the page's own content in its grid: the page is not blank.
            Assert.NotNull(details.Content);
            Assert.Contains(details.Content.LogicalChildren.OfType<Grid>().SelectMany(g => g.Children), x => x is Grid g && g.Children.Any());

            MobileApp.OnMain(() => App.NavigationService.GoBack());

            await Wait.Until(() => main.Navigation.NavigationStack.Count == 1);
            Assert.Same(home, main.CurrentPage);
        }

        [Fact]
        public async Task Back_on_a_shell_page_without_a_back_command_of_its_own_pops_it()
        {
            var shell = MobileApp.Create<Views.ShellView>();
            MobileApp.OnMain(() => Application.Current.MainPage = shell);
            var sync = MobileApp.Create<Views.SyncOfflineDataView>();
            MobileApp.OnMain(() => shell.Navigation.PushAsync(sync, false));
            await Wait.Until(() => shell.CurrentPage == sync);

            MobileApp.OnMain(() => shell.SendBackButtonPressed());

            // Only the shell's root (its home content) is left.
            await Wait.Until(() => shell.Navigation.NavigationStack.Count == 1);
        }

        [Fact]
        public void A_key_never_configured_is_refused()
        {
            MobileApp.Show(null);

            Assert.Throws<ArgumentException>(() => App.NavigationService.NavigateAsync("NoSuchView", null).GetAwaiter().GetResult());
        }
    }
}

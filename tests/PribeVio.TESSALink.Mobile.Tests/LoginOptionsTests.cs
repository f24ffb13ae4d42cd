/*
 * Drives the login options screen, built by the app's container, on the UI thread and checks where
 * each choice leads. The online command should open the login screen in online mode with connected
 * services on. Offline mode with one stored profile should list that profile, and selecting it
 * should open the PIN screen for it. Each test builds a fresh screen and makes it the root of a
 * new main page, so the navigation stack starts from it.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// First screen: the user picks online login or an offline profile; the choice sets whether the
    /// domain services go to the server or the local database.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class LoginOptionsTests
    {
        /// <summary>
        /// Start sets the app up once per process and returns at once on later calls, so static
        /// state such as App.CurrentSessionService carries over between tests in this collection.
        /// </summary>
        public LoginOptionsTests() => MobileApp.Start();

        [Fact]
        public async Task Online_login_opens_the_login_screen_in_online_mode_and_uses_the_server()
        {
            var options = MobileApp.Create<LoginOptionsView>();
            MobileApp.Show(options);
            // Forcing the flag off first means the later check proves the login command turned it
            // on, rather than reading a value an earlier test left.
            App.CurrentSessionService.SetUseConnectedServices(false);

            // OnMain waits only for the synchronous part of Execute, so the new screen is awaited
            // with Shows, which also lets any loading view do its work.
            MobileApp.OnMain(() => ((LoginOptionsViewModel)options.BindingContext).LoginCommand.Execute(null));

            var login = await MobileApp.Shows<LoginView>();
            var screen = (LoginViewModel)login.BindingContext;
            Assert.False(screen.UseOfflineMode);
            Assert.Equal("ONLINE LOGIN", screen.Title);
            Assert.True(App.CurrentSessionService.GetUseConnectedServices());
            // The options page is still below the login page, so the login screen was pushed on
            // top and did not replace the root.
            Assert.Equal(new[] { typeof(LoginOptionsView), typeof(LoginView) }, login.Navigation.NavigationStack.Select(x => x.GetType()));
        }

        [Fact]
        public async Task Switching_to_offline_with_stored_profiles_lists_them_and_picking_one_asks_for_its_pin()
        {
            var profile = new UserProfile { UserName = "pat" };
            // The profile service fake answers GetProfiles with MobileApp.Profiles, so the list
            // screen receives exactly this one profile.
            MobileApp.Profiles = new[] { profile };
            var options = MobileApp.Create<LoginOptionsView>();
            MobileApp.Show(options);

            // Setting the property alone, with no command, is enough to start the offline path.
            MobileApp.OnMain(() => ((LoginOptionsViewModel)options.BindingContext).UseOfflineMode = true);

            var list = await MobileApp.Shows<UserProfileListView>();
            Assert.False(App.CurrentSessionService.GetUseConnectedServices());
            var screen = (UserProfileListViewModel)list.BindingContext;
            Assert.Equal(new[] { profile }, screen.Items);

            // The list's selection runs SelectUserProfileCommand (UserProfileListView.xaml).
            var profiles = list.Content.LogicalChildren.OfType<Xamarin.Forms.CollectionView>().Single();
            MobileApp.OnMain(() => profiles.SelectedItem = profile);

            var pin = await MobileApp.Shows<PinView>();
            Assert.Same(profile, ((PinViewModel)pin.BindingContext).UserProfile);
        }
    }
}

/*
 * Tests how tenants are offered and named. ClassicLayoutTests builds tenant entities from JSON and
 * exercises the classic identity selector and classic settings screen against fake domain services
 * set on MobileApp.Domain. TenantNameTests wraps each test in SignedIn, which gives the current
 * user tenant::t1, named Alice Admin, and restores the user afterwards. It then checks that
 * switching identity online, or logging in offline with a profile, renames the tenant. Loading
 * views pushed along the way are attached by hand so they run their work.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.Ignite.Security;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using Xamarin.Forms;
using Xunit;
using CurrentUser = PribeVio.TESSALink.ViewModels.CurrentUser;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Tenants of a user with several identities: the classic tenant page and settings, and the tenant
    /// the default layout's settings name after a choice online or an offline login.
    /// </summary>
    public partial class ClassicLayoutTests
    {
        /// <summary>
        /// Allowing non-public default constructors lets Json.NET create entity types whose
        /// parameterless constructor is not public.
        /// </summary>
        internal static readonly JsonSerializerSettings Entity = new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor };

        /// <summary>
        /// The JSON is built by concatenation: Tenant("tenant::t1", "Alice Admin") gives
        /// {"id":"tenant::t1","type":"tenant","corporateContact":{"name":"Alice Admin"}}. Values
        /// are not escaped, so they must contain no quotes or backslashes.
        /// </summary>
        internal static ITenant Tenant(string id, string contact) =>
            JsonConvert.DeserializeObject<Tenant>("{\"id\":\"" + id + "\",\"type\":\"tenant\",\"corporateContact\":{\"name\":\"" + contact + "\"}}", Entity);

        [Fact]
        public Task The_classic_tenant_page_offers_the_server_s_tenants_and_switches_to_the_tapped_one() => Classic(async main =>
        {
            // The request count before this test lets the final check skip requests that earlier
            // tests made.
            var asked = MobileApp.Domain.Requests.Count;
            // GetByIds returns one tenant for each identity set below, which gives the screen its
            // two rows.
            MobileApp.Domain.Set(Fake<ITenantDomainService>.Create((name, args) => name == "GetByIds" ? new[] { Tenant("tenant::t1", "Alice Admin"), Tenant("tenant::branch", "Bob Branch") } : null).Service);
            // SwitchIdentity returns a user with only tenantId set, pointing at the branch tenant.
            MobileApp.Domain.Set(Fake<IUserDomainService>.Create((name, args) => name == "SwitchIdentity" ? JsonConvert.DeserializeObject<Model.Users.User>("{\"tenantId\":\"tenant::branch\"}", Entity) : null).Service);
            var screen = (TESSALink.ViewModels.Settings.IdentitySelectorViewModel)Resolve<TESSALink.ViewModels.Settings.IIdentitySelectorViewModel>();
            screen.UserIdentities = new[] { new ApplicationUserIdentity { TenantId = "tenant::t1" }, new ApplicationUserIdentity { TenantId = "tenant::branch" } };
            IUser chosen = null;
            // The completion event hands over the user the switch produced, and the test waits for
            // it below.
            screen.OnIdentitySelectorCompleted += user => chosen = user;

            MobileApp.OnMain(() => App.NavigationService.NavigateModalAsync("IdentitySelectorView", screen));
            var page = await Modal<Page>(main);
            // As Android does once the page shows.
            MobileApp.OnMain(() => ((IPageController)page).SendAppearing());
            // Rows are built asynchronously after the page appears, so the test waits until both
            // exist.
            await Wait.Until(() => MobileApp.Descendants(page).OfType<Syncfusion.ListView.XForms.ListViewItem>().Count() == 2);
            var row = MobileApp.Descendants(page).OfType<Syncfusion.ListView.XForms.ListViewItem>().Single(x => ((IdNameValueObject)x.ItemData).Name == "Bob Branch");
            // The tap is raised through the row's first tap recognizer, as a finger on the row
            // would do.
            MobileApp.OnMain(() => row.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(row));

            await Wait.Until(() => chosen != null);
            Assert.Equal("tenant::branch", chosen.TenantId);
            // The tenants and the switch are asked of the server: a new device has no tenants stored.
            Assert.Equal(new[] { true, true }, MobileApp.Domain.Requests.Skip(asked).Where(x => x.Service == typeof(ITenantDomainService) || x.Service == typeof(IUserDomainService)).Select(x => x.Connected));
        });

        [Fact]
        public Task Classic_settings_show_the_stored_date_format_selected() => Classic(async main =>
        {
            // No photo resolution is passed here, and the stored date format is yyyy-MM-dd.
            var stored = UserPreferences.CreateNew("tenant::t1", "user::pat", null, "en-US", true, true, false, null, new DateFormatPreference { GeneralDateFormat = "yyyy-MM-dd", KendoDateFormat = "yyyy-MM-dd" });
            MobileApp.Domain.Set(Fake<IUserPreferencesDomainService>.Create((name, args) => name == "GetPreferences" ? stored : null).Service);
            var screen = (TESSALink.ViewModels.Settings.SettingsViewModel)Resolve<TESSALink.ViewModels.Settings.ISettingsViewModel>();
            Settings.SettingsView page = null;

            // The page is created and made to appear in one UI-thread turn; appearing is what
            // starts loading the preferences.
            MobileApp.OnMain(() => ((IPageController)(page = new Settings.SettingsView { BindingContext = screen })).SendAppearing());

            var dateFormat = MobileApp.Descendants(page).OfType<Picker>().Single(x => x.Title == "Date format");
            // Selection happens only after the preferences load, so the test waits until an index
            // is set.
            await Wait.Until(() => dateFormat.SelectedIndex >= 0);
            Assert.Equal("yyyy-MM-dd", dateFormat.Items[dateFormat.SelectedIndex]);
            // A fake with no answers replaces this one, so later tests do not get the stored
            // entity.
            MobileApp.Domain.Set(Fake<IUserPreferencesDomainService>.Create().Service);
        });
    }

    [Collection(nameof(MobileApp))]
    public class TenantNameTests
    {
        public TenantNameTests() => MobileApp.Start();

        /// <summary>Runs a test on the signed-in user, put back as it was afterwards.</summary>
        static async Task SignedIn(System.Func<CurrentUser, Task> test)
        {
            // The cast to the concrete CurrentUser gives write access to TenantId and TenantName.
            var user = (CurrentUser)App.CurrentUser;
            // A separate CurrentUser, filled from the user through Update, holds the values that
            // are put back in finally.
            var before = new CurrentUser().Update(user);
            user.TenantId = "tenant::t1";
            user.TenantName = "Alice Admin";
            try { await test(user); }
            finally { user.Update(before); }
        }

        [Fact]
        public Task Choosing_another_identity_names_its_tenant() => SignedIn(async user =>
        {
            MobileApp.Domain.Set(Fake<ITenantDomainService>.Create((name, args) => name == "GetByIds" ? new[] { ClassicLayoutTests.Tenant("tenant::t1", "Alice Admin"), ClassicLayoutTests.Tenant("tenant::branch", "Bob Branch") } : null).Service);
            MobileApp.Domain.Set(Fake<IUserDomainService>.Create((name, args) => name == "SwitchIdentity" ? JsonConvert.DeserializeObject<Model.Users.User>("{\"tenantId\":\"tenant::branch\"}", ClassicLayoutTests.Entity) : null).Service);
            var selector = MobileApp.Create<IdentitySelectorView>();
            var screen = (IdentitySelectorViewModel)selector.BindingContext;
            // Loading with two identities before showing the screen fills Items with names taken
            // from GetByIds.
            await screen.Load(new ApplicationUserMetadata { UserIdentities = new[] { new ApplicationUserIdentity { TenantId = "tenant::t1" }, new ApplicationUserIdentity { TenantId = "tenant::branch" } } });
            MobileApp.Show(selector);

            MobileApp.OnMain(() => screen.SelectIdentityCommand.Execute(screen.Items.Single(x => x.Name == "Bob Branch")));
            // The switch pushes a loading view. Attach sends it PageLoaded, which is what makes it
            // do its work.
            await Wait.Until(() => MobileApp.Top is LoadingView);
            var loading = MobileApp.Top;
            MobileApp.Attach(loading);

            // Once the switch is done the app moves on to its home.
            await Wait.Until(() => MobileApp.Top != loading);
            Assert.Equal("tenant::branch", user.TenantId);
            Assert.Equal("Bob Branch", user.TenantName);
        });

        [Fact]
        public Task An_offline_login_names_the_tenant_of_its_profile() => SignedIn(async user =>
        {
            // A uniquely named temporary folder keeps runs apart and gives the app base directory
            // a profiles folder.
            var home = Path.Combine(Path.GetTempPath(), "tenant-name-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "profiles"));
            // The profile file holds an encrypted JSON CurrentUser named Tina Tech whose TenantId
            // is the branch tenant but with no tenant name.
            File.WriteAllText(Path.Combine(home, "profiles", "tina.json"), EncryptionHelper.EncryptString(JsonConvert.SerializeObject(new CurrentUser { Name = "Tina Tech", TenantId = "tenant::branch" })));
            var answer = MobileApp.ApplicationManager.Fake.Answer;
            // Only the ApplicationBaseDirectory getter is redirected. Every other call goes to the
            // previous answer, and the ?. covers a fake that has none.
            MobileApp.ApplicationManager.Fake.Answer = (name, args) => name == "get_ApplicationBaseDirectory" ? home : answer?.Invoke(name, args);
            try
            {
                var pin = MobileApp.Create<PinView>();
                var screen = (PinViewModel)pin.BindingContext;
                // The tenant name Bob Branch appears only on the profile's Tenant, and the
                // profile's synchronization is marked Completed.
                await screen.Load(new PinViewMessage(new UserProfile { Pin = "1234", UserProfileFileName = "tina.json", Tenant = IdNameValueObject.CreateNew("tenant::branch", "Bob Branch"),
                    SynchronizationCurrentOperation = Ignite.Synchronization.Client.SynchronizationCurrentOperation.Completed }));
                MobileApp.Show(pin);

                // The PIN entered matches the profile's PIN, so confirming goes on to the login.
                MobileApp.OnMain(() => { screen.Pin = "1234"; screen.ConfirmCommand.Execute(null); });
                await Wait.Until(() => MobileApp.Top is LoadingView);
                var loading = MobileApp.Top;
                MobileApp.Attach(loading);

                await Wait.Until(() => MobileApp.Top != loading);
                // The name comes from the decrypted file, while the tenant name can only come from
                // the profile's Tenant.
                Assert.Equal("Tina Tech", user.Name);
                Assert.Equal("Bob Branch", user.TenantName);
            }
            finally
            {
                MobileApp.ApplicationManager.Fake.Answer = answer;
                // The recursive delete removes the temporary folder and the profile file written
                // into it.
                Directory.Delete(home, true);
            }
        });
    }
}

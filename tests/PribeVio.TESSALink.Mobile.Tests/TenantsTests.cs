using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.Ignite.Security;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Tenants of a user with several identities: the classic tenant page and settings.
    /// </summary>
    public partial class ClassicLayoutTests
    {
        internal static readonly JsonSerializerSettings Entity = new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor };

        internal static ITenant Tenant(string id, string contact) =>
            JsonConvert.DeserializeObject<Tenant>("{\"id\":\"" + id + "\",\"type\":\"tenant\",\"corporateContact\":{\"name\":\"" + contact + "\"}}", Entity);

        [Fact]
        public Task The_classic_tenant_page_offers_the_server_s_tenants_and_switches_to_the_tapped_one() => Classic(async main =>
        {
            var asked = MobileApp.Domain.Requests.Count;
            MobileApp.Domain.Set(Fake<ITenantDomainService>.Create((name, args) => name == "GetByIds" ? new[] { Tenant("tenant::t1", "Alice Admin"), Tenant("tenant::branch", "Bob Branch") } : null).Service);
            MobileApp.Domain.Set(Fake<IUserDomainService>.Create((name, args) => name == "SwitchIdentity" ? JsonConvert.DeserializeObject<Model.Users.User>("{\"tenantId\":\"tenant::branch\"}", Entity) : null).Service);
            var screen = (TESSALink.ViewModels.Settings.IdentitySelectorViewModel)Resolve<TESSALink.ViewModels.Settings.IIdentitySelectorViewModel>();
            screen.UserIdentities = new[] { new ApplicationUserIdentity { TenantId = "tenant::t1" }, new ApplicationUserIdentity { TenantId = "tenant::branch" } };
            IUser chosen = null;
            screen.OnIdentitySelectorCompleted += user => chosen = user;

            MobileApp.OnMain(() => App.NavigationService.NavigateModalAsync("IdentitySelectorView", screen));
            await Wait.Until(() => main.Navigation.ModalStack.LastOrDefault() is Controls.CustomNavigationPage);
            var page = ((Controls.CustomNavigationPage)main.Navigation.ModalStack.Last()).CurrentPage;
            // As Android does once the page shows.
            MobileApp.OnMain(() => ((IPageController)page).SendAppearing());
            await Wait.Until(() => MobileApp.Descendants(page).OfType<Syncfusion.ListView.XForms.ListViewItem>().Count() == 2);
            var row = MobileApp.Descendants(page).OfType<Syncfusion.ListView.XForms.ListViewItem>().Single(x => ((IdNameValueObject)x.ItemData).Name == "Bob Branch");
            MobileApp.OnMain(() => row.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(row));

            await Wait.Until(() => chosen != null);
            Assert.Equal("tenant::branch", chosen.TenantId);
            // The tenants and the switch are asked of the server: a new device has no tenants stored.
            Assert.Equal(new[] { true, true }, MobileApp.Domain.Requests.Skip(asked).Where(x => x.Service == typeof(ITenantDomainService) || x.Service == typeof(IUserDomainService)).Select(x => x.Connected));
        });

        [Fact]
        public Task Classic_settings_show_the_stored_date_format_selected() => Classic(async main =>
        {
            var stored = UserPreferences.CreateNew("tenant::t1", "user::pat", null, "en-US", true, true, false, null, new DateFormatPreference { GeneralDateFormat = "yyyy-MM-dd", KendoDateFormat = "yyyy-MM-dd" });
            MobileApp.Domain.Set(Fake<IUserPreferencesDomainService>.Create((name, args) => name == "GetPreferences" ? stored : null).Service);
            var screen = (TESSALink.ViewModels.Settings.SettingsViewModel)Resolve<TESSALink.ViewModels.Settings.ISettingsViewModel>();
            Settings.SettingsView page = null;

            MobileApp.OnMain(() => ((IPageController)(page = new Settings.SettingsView { BindingContext = screen })).SendAppearing());

            var dateFormat = MobileApp.Descendants(page).OfType<Picker>().Single(x => x.Title == "Date format");
            await Wait.Until(() => dateFormat.SelectedIndex >= 0);
            Assert.Equal("yyyy-MM-dd", dateFormat.Items[dateFormat.SelectedIndex]);
            MobileApp.Domain.Set(Fake<IUserPreferencesDomainService>.Create().Service);
        });
    }
}

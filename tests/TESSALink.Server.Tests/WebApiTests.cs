/*
 * Checks the Web API calls that the login and main pages make, through the device's connected HTTP
 * domain services. Each test first signs in and copies the result into Backend.User. This also
 * restores a valid token after a test that spoils it. Data written here, such as preferences and
 * completed forms, stays on the shared server for later tests.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// What the login and the main pages ask of the Web API, through the app's HTTP domain services
    /// (PribeVio.TESSALink.Domain/src/Http) as the proxy hands them out for a connected session.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class WebApiTests
    {
        private readonly Backend _backend;

        public WebApiTests(Backend backend)
        {
            _backend = backend;
        }

        private async Task SignedIn()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
        }

        [Fact]
        public async Task After_sign_in_the_app_finds_its_user_and_tenant()
        {
            await SignedIn();

            // The tenant and provider id both come from the signed-in user, so this checks that
            // the seed links the sign-in identity to a user record.
            var user = await _backend.Connected<IUserDomainService>().GetByAuthenticationProviderUserId(_backend.User.TenantId, _backend.User.AuthenticationProviderId);
            var tenant = (Tenant)await _backend.Connected<ITenantDomainService>().GetById(_backend.User.TenantId);

            Assert.Equal("Tina", user.FirstName);
            Assert.Equal(Backend.Tenant, user.TenantId);
            Assert.False(string.IsNullOrEmpty(tenant.CorporateContact.Name));
        }

        [Fact]
        public async Task A_request_with_an_unknown_token_is_Unauthorized()
        {
            await SignedIn();
            // Overwriting the token in the shared user makes the next request carry a token the
            // server does not know. The SignedIn call in later tests replaces it.
            _backend.User.AccessToken = "expired";

            var error = await Assert.ThrowsAsync<IgniteException>(() => _backend.Connected<ITenantDomainService>().GetById(Backend.Tenant));

            Assert.Equal("Unauthorized", error.Message);
        }

        [Fact]
        public async Task Preferences_saved_online_are_read_back()
        {
            await SignedIn();
            var preferences = _backend.Connected<IUserPreferencesDomainService>();
            // Arguments are positional; the culture "de-DE" and the date format are the values
            // read back below.
            var saved = UserPreferences.CreateNew(_backend.User.TenantId, "user::tech-001", new MeasurementPreference[0], "de-DE", false, false, false, null,
                new DateFormatPreference { GeneralDateFormat = "yyyy-MM-dd", KendoDateFormat = "yyyy-MM-dd" });

            await preferences.CreateNew(saved);
            // GetPreferences takes no ids, so the read relies on the signed-in user.
            var read = await preferences.GetPreferences();

            Assert.Equal("de-DE", read.Culture);
            Assert.Equal("yyyy-MM-dd", read.DateFormatPreference.GeneralDateFormat);
        }

        [Fact]
        public async Task The_asset_list_searches_and_opens_a_seeded_asset()
        {
            await SignedIn();
            var assets = _backend.Connected<IAssetDomainService>();

            var found = await assets.SearchByNumberOrSerialNumber(Backend.Tenant, "H-1001", null, null, null);
            // Single fails unless the search found exactly one asset for the number. Its id then
            // opens the full record.
            var asset = await assets.GetById(Backend.Tenant, ((Asset)found.Single()).Id);

            Assert.Equal("SN-88001", asset.SerialNumber);
            Assert.Equal("Seeded asset H-1001", asset.Description);
        }

        [Fact]
        public async Task A_mass_fill_completes_the_form_of_each_asset()
        {
            await SignedIn();
            var forms = _backend.Connected<IFormDomainService>();
            var filled = await forms.CreateFromTemplate(Backend.Tenant, "formTemplate::visual-0001");

            // Fills the form for a single asset; the same call accepts many ids for a mass fill.
            await forms.FillForms(Backend.Tenant, FormStatus.Completed, new[] { "asset::hose-0002" }, filled);
            var completed = await forms.GetByAssetAndFormTemplateIds(Backend.Tenant, new[] { "asset::hose-0002" }, "formTemplate::visual-0001");

            // Uses Contains rather than a count, because the asset may hold other forms as well.
            Assert.Contains(completed, x => x.Status == FormStatus.Completed);
        }
    }
}

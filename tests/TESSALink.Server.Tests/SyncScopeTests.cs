/*
 * Checks what a tech's synchronization puts in the device's local store: the user's own document,
 * tags, theme and preferences. SignInAndSynchronize signs in, then pulls and pushes with an
 * ownerId filter set to the signed-in tenant. The settings test runs it twice so a local change
 * goes out to the server. The last two tests are online-only: one reads the tenant name on the
 * user, the other signs in as the lead and reads branch locations.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// What an offline profile needs besides assets: the signed-in user's own user document, the
    /// tenant's tags and theme reach the device by synchronization, so settings saved offline
    /// are kept and go back to the server.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class SyncScopeTests
    {
        private readonly Backend _backend;

        public SyncScopeTests(Backend backend)
        {
            _backend = backend;
        }

        private async Task SignInAndSynchronize()
        {
            // Sign-in comes first because the options and branch below use _backend.User.TenantId.
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
            var options = new SelectiveSynchronizationOptions { IncludeMetadataDocuments = true };
            options.TextFieldFilters.Add(new SelectiveSynchronizationParameter("ownerId", new List<object> { _backend.User.TenantId }));
            var client = _backend.Device.GetRequiredService<IClientSynchronizationDomainService>();
            await client.Synchronize(_backend.User.TenantId, null, options, null, new SynchronizationBranchOptions(_backend.User.TenantId, SynchronizationOperation.PullAndPush));
        }

        [Fact]
        public async Task A_synchronization_brings_the_users_own_document_the_tags_and_the_theme()
        {
            await SignInAndSynchronize();

            // The local lookup uses the tech's provider id, so it finds the tech's own document
            // only if synchronization brought it.
            var user = await _backend.Local<IUserDomainService>().GetByAuthenticationProviderUserId(Backend.Tenant, "auth0|tech-001");
            var tags = await _backend.Local<ITagDomainService>().GetAll();
            var theme = await _backend.Local<IThemeDomainService>().GetCurrent(Backend.Tenant);

            Assert.Equal("user::tech-001", user.Id);
            Assert.Contains(tags, x => x.Name == "Hose");
            Assert.Equal("theme::acme-0001", theme.Id);
        }

        [Fact]
        public async Task Settings_saved_offline_stand_on_the_server_after_the_next_synchronization()
        {
            await SignInAndSynchronize();
            var local = _backend.Local<IUserPreferencesDomainService>();
            // GetPreferences takes no tenant or user, so it reads for the session set up by the
            // sign-in above.
            var preferences = (UserPreferences)await local.GetPreferences();
            preferences.PhotoResolution = PhotoResolution.Large;

            // As Settings saves them: preferences never stored are created, which needs the user.
            if (string.IsNullOrEmpty(preferences.Id))
                await local.CreateNew(preferences);
            else
                await local.Update(preferences.Id, preferences);
            // The second synchronization pushes the local change to the server.
            await SignInAndSynchronize();

            Assert.Equal(PhotoResolution.Large, (await local.GetPreferences()).PhotoResolution);
            // Reading through the connected service shows that the change reached the server, not
            // only the local store.
            Assert.Equal(PhotoResolution.Large, (await _backend.Connected<IUserPreferencesDomainService>().GetPreferences()).PhotoResolution);
        }

        [Fact]
        public async Task The_user_read_from_the_server_carries_its_tenants_name()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);

            var user = await _backend.Connected<IUserDomainService>().GetByAuthenticationProviderUserId(Backend.Tenant, "auth0|tech-001");

            // The cast to the concrete User is needed to read TenantName; the seed data is
            // expected to name the tenant "Alice Admin".
            Assert.Equal("Alice Admin", ((PribeVio.TESSALink.Model.Users.User)user).TenantName);
        }

        [Fact]
        public async Task The_branch_has_a_location_to_choose_in_the_sync_options()
        {
            // This test signs in as the lead rather than the tech.
            SignInTests.Copy(await SignInTests.SignIn(_backend, "lead@tessalink.test", "Lead!2024"), _backend.User);

            var locations = await _backend.Connected<ILocationDomainService>().GetCustomerBranchAndEcoCircleParticipantLocations(Backend.Branch);

            // Passes if at least one returned location belongs to the branch tenant.
            Assert.Contains(locations, x => ((PribeVio.TESSALink.Model.Locations.Location)x).TenantId == Backend.Branch);
        }
    }
}

/*
 * Drives the classic-layout sync screen against faked services and checks what it asks of the sync
 * client. Each test sets the profile's last operation, the network state and the saved selective
 * options, then runs Synchronize, FirstSync, ExportInteractive or an operation report. The checks
 * read the recorded client call's arguments (tenant, resume point, filters, branches), the alerts
 * raised and the loading and profile calls. The temp folder, alert list, profile and online flag
 * live in fields that the fake handlers read each time they are called, so a test sets them before
 * it acts.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Settings;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using Xunit;

namespace PribeVio.TESSALink.ViewModels.Tests
{
    /// <summary>
    /// Classic-layout synchronization: what is asked of the sync client (tenant, resume point, owner
    /// scope, branches pushed and pulled) from the saved preferences and the profile's last operation.
    /// </summary>
    public sealed class SynchronizeTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder; the app manager
        /// fake returns it as both base and temp directory.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "h9-sync-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The recorder of the default sync client, used to read its calls; its Synchronize answers
        /// true and every other member answers null.
        /// </summary>
        readonly Fake<IClientSynchronizationDomainService> _client;
        readonly IClientSynchronizationDomainService _clientService;
        readonly Fake<IUserProfileService> _profiles;
        readonly IUserProfileService _profileService;
        /// <summary>
        /// Collects what the alert fake records, so tests can look for entries that begin with
        /// "ShowError".
        /// </summary>
        readonly System.Collections.Generic.List<string> _alerts = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Left null unless a test sets it, in which case GetProfile answers null, which is the
        /// no-local-profile case.
        /// </summary>
        UserProfile _profile;
        /// <summary>
        /// Read by the HasInternet getter on every call, so setting it to false before acting takes
        /// the screen offline.
        /// </summary>
        bool _online = true;

        public SynchronizeTests()
        {
            Directory.CreateDirectory(_folder);
            (_clientService, _client) = Fake<IClientSynchronizationDomainService>.Create((name, args) => name == "Synchronize" ? (object)true : null);
            (_profileService, _profiles) = Fake<IUserProfileService>.Create((name, args) => name == "GetProfile" ? _profile : null);
        }

        public void Dispose()
        {
            // Deletes the folder and everything written into it recursively.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Builds the screen with every dependency faked. Only preferences are supplied. The client
        /// and loading service can be swapped for a test's own fakes.
        /// </summary>
        SynchronizeViewModel Screen(IUserPreferences preferences, IClientSynchronizationDomainService client = null, ILoadingService loading = null)
        {
            // The proxy gives the screen its domain services; only GetPreferences returns data,
            // every other member returns null.
            var proxy = new ServiceProxy()
                .Add(Fake<IUserPreferencesDomainService>.Create((name, args) => name == "GetPreferences" ? preferences : null).Service)
                .Add(Fake<ITenantDomainService>.Create().Service)
                .Add(Fake<IAttributeDomainService>.Create().Service)
                .Add(Fake<IManufacturerDomainService>.Create().Service)
                .Add(Fake<ITagDomainService>.Create().Service);

            return new SynchronizeViewModel(
                Fake<INavigationService>.Create().Service,
                Fake<ICurrentSessionService>.Create().Service,
                Fakes.User("sync:data"),
                proxy,
                Fake<IFileReplicationDomainService>.Create().Service,
                client ?? _clientService,
                Fakes.Alerts(true, _alerts),
                Fake<IApplicationManager>.Create((name, args) =>
                    name == "get_HasInternet" ? (object)_online : name == "get_ApplicationBaseDirectory" || name == "get_ApplicationTempDirectory" ? _folder : null).Service,
                Fakes.Translation(),
                Fake<ILoginService>.Create().Service,
                loading ?? Fake<ILoadingService>.Create().Service,
                _profileService);
        }

        /// <summary>
        /// Saved preferences for user "user::1" in tenant "tenant::t1", with no measurement
        /// preferences and "en-US"; null options means nothing was saved.
        /// </summary>
        static IUserPreferences Preferences(ApplicationSpecificSelectiveSynchronizationOptions options) =>
            UserPreferences.CreateNew("tenant::t1", "user::1", new MeasurementPreference[0], "en-US", false, false, false, options);

        /// <summary>
        /// Fails unless Synchronize was called exactly once, and returns that call.
        /// </summary>
        Call SynchronizeCall() => Assert.Single(_client.CallsTo("Synchronize"));

        /// <summary>
        /// Renders the fifth argument, the branch array, as "name:operation" pairs joined by
        /// commas, e.g. "tenant::t1:Pull".
        /// </summary>
        static string Branches(Call call) =>
            string.Join(",", ((SynchronizationBranchOptions[])call.Args[4]).Select(x => x.BranchName + ":" + x.Operation));

        [Fact]
        public async Task Without_saved_options_the_users_tenant_is_synchronized_from_the_last_change()
        {
            _profile = new UserProfile { SynchronizationCurrentOperation = SynchronizationCurrentOperation.Completed, SynchronizationCurrentChangeId = "change-17" };

            await Screen(Preferences(null)).Synchronize();

            // Arguments read in order are the tenant, the resume change id, the selective options,
            // and at index 4 the branches.
            var call = SynchronizeCall();
            Assert.Equal("tenant::t1", call.Args[0]);
            Assert.Equal("change-17", call.Args[1]);
            var options = (SelectiveSynchronizationOptions)call.Args[2];
            Assert.True(options.IncludeMetadataDocuments);
            var owners = Assert.Single(options.TextFieldFilters);
            Assert.Equal("ownerId", owners.FieldName);
            Assert.Equal(new object[] { "tenant::t1" }, owners.Value);
            // A completed last run pushes the Tenant.Any branch and pulls the user's tenant, in
            // that order.
            Assert.Equal(Tenant.Any + ":Push,tenant::t1:Pull", Branches(call));
        }

        [Fact]
        public async Task Saved_options_scope_the_run_and_an_interrupted_push_resumes_only_the_push()
        {
            _profile = new UserProfile { SynchronizationCurrentOperation = SynchronizationCurrentOperation.PushSpecific, SynchronizationCurrentChangeId = "change-3" };
            var saved = new ApplicationSpecificSelectiveSynchronizationOptions
            {
                LocationIds = new System.Collections.ObjectModel.ObservableCollection<string> { "location::9" },
                OwnerIds = new System.Collections.ObjectModel.ObservableCollection<string> { "tenant::customer" }
            };

            await Screen(Preferences(saved)).Synchronize();

            var call = SynchronizeCall();
            var filters = ((SelectiveSynchronizationOptions)call.Args[2]).TextFieldFilters;
            Assert.Equal(new[] { "ownerId", "locationId" }, filters.Select(x => x.FieldName));
            // With PushSpecific recorded as the last operation, the only branch asked for is the
            // user's tenant with Push.
            Assert.Equal("tenant::t1:Push", Branches(call));
        }

        [Fact]
        public async Task A_first_sync_starts_over_without_a_resume_point()
        {
            // PullGlobal counts as a first sync that did not finish, so the recorded change id is
            // not used.
            _profile = new UserProfile { SynchronizationCurrentOperation = SynchronizationCurrentOperation.PullGlobal, SynchronizationCurrentChangeId = "change-3" };

            await Screen(Preferences(null)).Synchronize();

            Assert.Null(SynchronizeCall().Args[1]);
        }

        [Fact]
        public async Task Progress_of_a_synchronize_after_a_first_sync_is_counted_once()
        {
            var handlers = new System.Collections.Generic.List<Action<SynchronizationStatus, int, int>>();
            // Copies the handler list before calling each handler, so a handler that unsubscribes
            // during a report does not break the loop.
            void Report(SynchronizationStatus status, int count, int total) => handlers.ToList().ForEach(x => x(status, count, total));
            var client = Fake<IClientSynchronizationDomainService>.Create((name, args) =>
            {
                if (name == "add_SynchronizationStatusReported") handlers.Add((Action<SynchronizationStatus, int, int>)args[0]);
                if (name == "remove_SynchronizationStatusReported") handlers.Remove((Action<SynchronizationStatus, int, int>)args[0]);
                // The first sync reports Completed with zero counts; the later Synchronize reports
                // Downloading 1 of 10.
                if (name == "FirstSync") Report(SynchronizationStatus.Completed, 0, 0);
                if (name == "Synchronize") Report(SynchronizationStatus.Downloading, 1, 10);
                return name == "FirstSync" || name == "Synchronize" ? (object)true : null;
            }).Service;
            var screen = Screen(Preferences(null), client);

            // FirstSync is not awaited, so the test polls until the screen says it has
            // synchronized and is no longer running.
            screen.FirstSync();
            await Wait.Until(() => screen.HasEverSynchronized && !screen.IsRunning);
            await screen.Synchronize();

            // The one Downloading report carries 1, and the total must be 1. A second handler
            // still subscribed from the first sync would show up as a higher total.
            Assert.Equal(1UL, screen.DataReplicationCompletedDocuments);
        }

        [Fact]
        public async Task Without_internet_nothing_is_synchronized_and_the_user_is_told()
        {
            _online = false;
            _profile = new UserProfile();

            await Screen(Preferences(null)).Synchronize();

            Assert.Empty(_client.CallsTo("Synchronize"));
            Assert.Contains(_alerts, x => x.StartsWith("ShowError"));
        }

        [Fact]
        public async Task Exporting_before_the_tenants_are_loaded_hides_the_loading_popup_and_tells_the_user()
        {
            // The loading fake is kept so the test can count HideLoadingPopup calls.
            var (loading, popups) = Fake<ILoadingService>.Create();

            // The tenant service fake answers null, so the tenants are never loaded when the
            // export runs.
            await Screen(Preferences(null), loading: loading).ExportInteractive();

            Assert.Single(popups.CallsTo("HideLoadingPopup"));
            Assert.Contains(_alerts, x => x.StartsWith("ShowError"));
        }

        [Fact]
        public void An_operation_report_without_a_local_profile_saves_nothing()
        {
            // No test profile is set, so GetProfile answers null and the report must not save
            // anything.
            Screen(Preferences(null)).OnSynchronizationCurrentOperationReported(SynchronizationCurrentOperation.PullSpecific, "change-5");

            Assert.Empty(_profiles.CallsTo("SaveLocalUserProfile"));
        }
    }
}

/*
 * Tests the location details screen against a fake location service: GetById returns a location
 * named Stored yard, and CreateNew returns its second argument, the location to create. Screen
 * builds a view model with the given scopes, and NewLocationScreen loads it in create mode under a
 * context and waits until Data is present and IsNew is set. The tests cover the scope checks on
 * edit, delete and update, saving a new location, refusing a location without a name, and Cancel
 * in both modes. In view mode Cancel fetches the location again; in create mode it starts the
 * location over.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.ViewModels.Locations.LocationDetails;
using PribeVio.TESSALink.ViewModels.Services;
using Xunit;

namespace PribeVio.TESSALink.ViewModels.Tests
{
    /// <summary>
    /// The location details screen: permissions from the user's scopes, save of a new location,
    /// cancel that throws the edits away.
    /// </summary>
    public class LocationDetailsTests
    {
        readonly Fake<ILocationDomainService> _locations;
        readonly List<string> _alerts = new List<string>();
        readonly ServiceProxy _proxy;

        public LocationDetailsTests()
        {
            (ILocationDomainService service, Fake<ILocationDomainService> fake) = Fake<ILocationDomainService>.Create((name, args) =>
            {
                switch (name)
                {
                    case "GetById": return Location.CreateNew("tenant::t1", "Stored yard");
                    // CreateNew hands back the location it was given, as a server that stored it
                    // unchanged would.
                    case "CreateNew": return args[1];
                    default: return null;
                }
            });
            _locations = fake;
            _proxy = new ServiceProxy()
                .Add(service)
                .Add(Fake<ITenantDomainService>.Create().Service);
        }

        /// <summary>
        /// Every dependency except the alerts, the user and the proxy is an empty fake; errors
        /// passed to the exception handler go into _alerts with an "error:" prefix.
        /// </summary>
        LocationDetailViewModel Screen(params string[] scopes) => new LocationDetailViewModel(
            Fakes.Alerts(true, _alerts),
            Fake<ICurrentSessionService>.Create().Service,
            Fakes.User(scopes),
            _proxy,
            Fake<IExceptionHandlerService>.Create((name, args) => { _alerts.Add("error:" + args[0]); return null; }).Service,
            Fake<ILoadingService>.Create().Service,
            Fake<INavigationService>.Create().Service,
            Fakes.Translation());

        /// <summary>A screen with the create scope, loaded on a new location under the given context.</summary>
        async Task<LocationDetailViewModel> NewLocationScreen(string contextId, string contextName)
        {
            var screen = Screen("create:location");
            // The context sets the tenant the new location belongs to; the save test checks that
            // it reaches CreateNew as the first argument.
            screen.Context = IdNameValueObject.CreateNew(contextId, contextName);
            screen.CurrentAction = LocationDetailsActions.CreateNew;
            screen.Load();
            // Loading is asynchronous, so the test waits for both the data and the new flag before
            // it acts.
            await Wait.Until(() => screen.Data != null && screen.IsNew);
            return screen;
        }

        [Fact]
        public void Delete_and_edit_are_offered_only_to_users_holding_their_scopes()
        {
            var reader = Screen("read:location");
            var editor = Screen("update:location", "delete:location");

            // No location is loaded here, so only the scopes decide what is offered.
            Assert.False(reader.DeleteCommand.CanExecute(null));
            Assert.False(reader.ShowEdit);
            Assert.True(editor.DeleteCommand.CanExecute(null));
            Assert.True(editor.ShowEdit);
        }

        [Fact]
        public void A_new_location_needs_the_create_scope_and_an_existing_one_the_update_scope()
        {
            var updater = Screen("update:location");

            // CanUpdateLocation follows update:location for an existing location and
            // create:location for a new one, so the same user loses it once IsNew becomes true.
            Assert.True(updater.CanUpdateLocation);
            updater.IsNew = true;
            Assert.False(updater.CanUpdateLocation);
            Assert.True(new LocationDetailViewModel(Fakes.Alerts(true), Fake<ICurrentSessionService>.Create().Service, Fakes.User("create:location"), _proxy,
                Fake<IExceptionHandlerService>.Create().Service, Fake<ILoadingService>.Create().Service, Fake<INavigationService>.Create().Service,
                Fakes.Translation()) { IsNew = true }.CanUpdateLocation);
        }

        [Fact]
        public async Task Saving_a_new_location_creates_it_under_the_chosen_context()
        {
            var screen = await NewLocationScreen("tenant::branch", "Branch");
            var saved = false;
            screen.LocationSaved += () => saved = true;
            // A fresh location already counts as dirty, and Save is available before any edit.
            Assert.True(screen.Data.GetIsDirty());
            Assert.True(screen.SaveCommand.CanExecute(null));

            screen.Data.Name = "Yard 7";
            screen.SaveCommand.Execute(null);
            // Saving is asynchronous; the LocationSaved event marks its end.
            await Wait.Until(() => saved);

            var created = Assert.Single(_locations.CallsTo("CreateNew"));
            Assert.Equal("tenant::branch", created.Args[0]);
            Assert.Equal("Yard 7", ((Location)created.Args[1]).Name);
            // After a successful save the screen leaves new mode.
            Assert.False(screen.IsNew);
        }

        [Fact]
        public async Task A_location_without_a_name_is_not_saved()
        {
            var screen = await NewLocationScreen("tenant::t1", "Tenant");

            // The name was never set, so Save ends in an error alert, CreateNew is never called
            // and the screen stays in new mode.
            screen.SaveCommand.Execute(null);
            await Wait.Until(() => _alerts.Any(x => x.StartsWith("ShowError")));

            Assert.Empty(_locations.CallsTo("CreateNew"));
            Assert.True(screen.IsNew);
        }

        [Fact]
        public async Task Cancel_reloads_the_stored_location_and_drops_the_edits()
        {
            var screen = Screen("update:location");
            screen.Context = IdNameValueObject.CreateNew("tenant::t1", "Tenant");
            screen.Id = "location::1";
            screen.CurrentAction = LocationDetailsActions.ViewExisting;
            screen.Load();
            // An existing location loaded in view mode by a user with the update scope is expected
            // to start in editing.
            await Wait.Until(() => screen.Data != null && screen.IsEditing);
            Assert.False(screen.Data.GetIsDirty());

            screen.Data.Name = "Edited";
            Assert.True(screen.Data.GetIsDirty());
            screen.CancelCommand.Execute(null);
            // Cancel fetches the location again, so a second GetById call (the first came from
            // Load) marks the reload.
            await Wait.Until(() => _locations.CallsTo("GetById").Count() == 2 && screen.Data != null);

            // The reloaded copy carries the stored name, so the edit is gone and editing has
            // ended.
            Assert.Equal("Stored yard", screen.Data.Name);
            Assert.False(screen.IsEditing);
        }

        [Fact]
        public async Task Cancel_on_a_new_location_starts_it_over_without_fetching()
        {
            var screen = await NewLocationScreen("tenant::t1", "Tenant");
            screen.Data.Name = "Yard 9";
            screen.SelectedParentLocation = IdNameValueObject.CreateNew("location::p", "Parent");

            screen.CancelCommand.Execute(null);
            // For a new location, Cancel clears the name to an empty string and removes the chosen
            // parent.
            await Wait.Until(() => screen.SelectedParentLocation == null && screen.Data?.Name == string.Empty);

            // No fetch happens, and the screen stays in editing, ready for a fresh entry.
            Assert.Empty(_locations.CallsTo("GetById"));
            Assert.True(screen.IsEditing);
        }
    }
}

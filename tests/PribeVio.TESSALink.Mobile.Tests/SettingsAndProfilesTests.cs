/*
 * Checks the default layout's settings screen against stored preferences, and the delete path of
 * the offline profile list. OpenSettings seeds the session's date format and photo resolution and
 * then pushes a hand-built SettingsView onto a fresh main page. The save test keeps the fake
 * Update call pending so it can see that going back waits for the save. The delete test wraps the
 * shared profile fake's answer and restores it, along with Profiles, in finally.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Settings (default layout) keep what the user changed, and the offline profile list lets the
    /// last profile go.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class SettingsAndProfilesTests
    {
        public SettingsAndProfilesTests() => MobileApp.Start();

        private static SettingsView OpenSettings(string dateFormat, PhotoResolution photoResolution)
        {
            // Both date format fields get the same value, so either one the screen reads gives the
            // same selection.
            App.CurrentSessionService.SetDateFormatPreference(new DateFormatPreference { GeneralDateFormat = dateFormat, KendoDateFormat = dateFormat });
            App.CurrentSessionService.SetPhotoResolution(photoResolution);
            SettingsView settings = null;
            var main = MobileApp.Show(null);
            MobileApp.OnMain(() =>
            {
                // The view model is built directly, not through the container, with a fake
                // application information service and the shared domain proxy.
                settings = new SettingsView(new SettingsViewModel(Fake<IApplicationInformation>.Create().Service, App.CurrentSessionService, MobileApp.Domain, App.CurrentUser));
                // The push is not awaited; without animation the page is on the stack by the time
                // OnMain returns.
                main.PushAsync(settings, false);
            });
            return settings;
        }

        [Fact]
        public async Task Going_back_from_settings_leaves_only_once_the_changed_settings_are_saved()
        {
            // The stored entity starts at M/d/yyyy and Low, the same values the session is seeded
            // with, so any difference in what is saved comes from the edits below.
            var stored = UserPreferences.CreateNew("tenant::t1", "user::pat", null, "en-US", true, true, false, null,
                new DateFormatPreference { GeneralDateFormat = "M/d/yyyy", KendoDateFormat = "M/d/yyyy" }, PhotoResolution.Low);
            stored.Id = "userPreferences::pat";
            // Update returns this task, so the save stays pending until the test completes it.
            var saving = new TaskCompletionSource<IUserPreferences>();
            var preferences = Fake<IUserPreferencesDomainService>.Create((name, args) => name == "GetPreferences" ? stored : name == "Update" ? saving.Task : null);
            MobileApp.Domain.Set(preferences.Service);
            // As App() sets it from the container.
            App.DomainServiceProxy = MobileApp.Domain;
            try
            {
                var settings = OpenSettings("M/d/yyyy", PhotoResolution.Low);
                var screen = (SettingsViewModel)settings.BindingContext;
                MobileApp.OnMain(() =>
                {
                    screen.PhotoResolution = PhotoResolution.Large;
                    screen.GeneralDateFormat = "yyyy-MM-dd";
                    // The edits and the back command run in one UI-thread turn, so going back sees
                    // both changes.
                    screen.GoBackCommand.Execute(null);
                });

                await Wait.Until(() => preferences.Fake.CallsTo("Update").Any());
                // Update has been called but not completed, and settings is still on top: leaving
                // waits for the save.
                Assert.Same(settings, MobileApp.Top);
                // Completing the save lets the pending back navigation go on.
                saving.SetResult(stored);
                await Wait.Until(() => MobileApp.Top != settings);
                // The second argument to Update is the preferences entity being saved, here
                // expected to carry Large and yyyy-MM-dd.
                var saved = (UserPreferences)preferences.Fake.CallsTo("Update").Single().Args[1];
                Assert.Equal(PhotoResolution.Large, saved.PhotoResolution);
                Assert.Equal("yyyy-MM-dd", saved.DateFormatPreference.GeneralDateFormat);
            }
            finally
            {
                // Replacing the fake with one that gives no answers keeps later tests from getting
                // this entity or a pending save.
                MobileApp.Domain.Set(Fake<IUserPreferencesDomainService>.Create().Service);
            }
        }

        [Fact]
        public void Settings_show_the_stored_default_date_format()
        {
            var settings = OpenSettings("M/d/yyyy", PhotoResolution.Low);

            Picker dateFormat = null;
            // The search goes two levels below the page content, and Single throws unless exactly
            // one picker has this title.
            MobileApp.OnMain(() => dateFormat = settings.Content.LogicalChildren.SelectMany(x => x.LogicalChildren).OfType<Picker>().Single(x => x.Title == "Date format"));

            // The picker shows the item at its selected index (none when the value is not an item).
            Assert.True(dateFormat.SelectedIndex >= 0);
            // With M/d/yyyy stored, the selected item must be that very string.
            Assert.Equal("M/d/yyyy", dateFormat.Items[dateFormat.SelectedIndex]);
        }

        [Fact]
        public async Task Deleting_the_last_offline_profile_returns_to_the_login_options()
        {
            var profile = new UserProfile { UserName = "pat", UserProfileFileName = "pat.json" };
            MobileApp.Profiles = new[] { profile };
            // The previous answer is kept so every other call, GetProfiles included, still gets
            // its usual reply.
            var answer = MobileApp.UserProfiles.Fake.Answer;
            // DeleteUserProfile answers with its first argument, for example the profile being
            // deleted.
            MobileApp.UserProfiles.Fake.Answer = (name, args) => name == "DeleteUserProfile" ? args[0] : answer(name, args);
            try
            {
                var options = MobileApp.Create<LoginOptionsView>();
                MobileApp.Show(options);
                MobileApp.OnMain(() => ((LoginOptionsViewModel)options.BindingContext).UseOfflineMode = true);
                var list = await MobileApp.Shows<UserProfileListView>();

                // Deleting asks for confirmation first, through an alert popup, before anything is
                // removed.
                MobileApp.OnMain(() => ((UserProfileListViewModel)list.BindingContext).DeleteUserProfileCommand.Execute(profile));
                await Wait.Until(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<Popups.AlertPopup>().Any());
                var question = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<Popups.AlertPopup>().Last();
                MobileApp.OnMain(() => ((IButtonController)question.Content.LogicalChildren.OfType<Button>().Single(x => x.Text == "Yes")).SendClicked());

                // With the only profile gone, the app goes back to the options screen, and delete
                // must have been called exactly once.
                await Wait.Until(() => MobileApp.Top is LoginOptionsView);
                Assert.Single(MobileApp.UserProfiles.Fake.CallsTo("DeleteUserProfile"));
            }
            finally
            {
                MobileApp.UserProfiles.Fake.Answer = answer;
                MobileApp.Profiles = new UserProfile[0];
            }
        }
    }
}

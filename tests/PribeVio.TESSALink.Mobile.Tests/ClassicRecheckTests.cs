/*
 * Two classic-layout tests that drive the main contents view model's navigation command on the
 * main thread, then wait for the screen, modal or alert it leads to. The first opens the location
 * list and picks the only entry in the parent-location picker. It then checks that the list's
 * parent criteria take that entry's name and that the modal stack empties. The second runs the
 * latest-certificate command with a theme fake in place. It checks that an alert reports no
 * certificate and that OpenFile was not called again.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.ViewModels.Controls.LocationSelection;
using PribeVio.TESSALink.ViewModels.Locations.LocationList;
using PribeVio.TESSALink.ViewModels.MainContents;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Classic layout, checked again on merged main: a picker's choice comes back once it closes, latest
    /// certificate without certificates, the Fail popup.
    /// </summary>
    public partial class ClassicLayoutTests
    {
        [Fact]
        public Task The_parent_location_chosen_in_the_classic_picker_filters_the_location_list() => Classic(async main =>
        {
            var contents = (MainContentsViewModel)Resolve<IMainContentsViewModel>();
            // JSON with non-public default constructors allowed builds the Location from just its
            // id, type and name.
            var yard = JsonConvert.DeserializeObject<Location>("{\"id\":\"location::yard\",\"type\":\"location\",\"name\":\"Main Yard\"}",
                new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });
            // The lambda returns the yard for a call named Search and null for any other call, so
            // the picker's tree has one location to show.
            MobileApp.Domain.Set(Fake<TESSALink.Domain.ILocationDomainService>.Create((name, args) => name == "Search" ? new ILocation[] { yard } : null).Service);

            MobileApp.OnMain(() => contents.NavigationCommand.Execute("location"));
            await Wait.Until(() => MainContentsViewModel.CurrentViewModel is LocationListViewModel);
            var list = (LocationListViewModel)MainContentsViewModel.CurrentViewModel;
            MobileApp.OnMain(() => list.SelectParentLocationCommand.Execute(null));
            var picker = (LocationSelectionViewModel)(await Modal<Controls.LocationSelectionView>(main)).BindingContext;
            // Nothing is chosen yet while the picker is open, so the criteria are still null here.
            // The later wait therefore proves that the value arrived through the picker.
            Assert.Null(list.ParentLocationSearchCriteria);

            MobileApp.OnMain(() =>
            {
                // Single() also asserts that the one location from the search fake is the only
                // tree entry.
                picker.SelectedItem = picker.TreeViewLocationModels.Single();
                picker.SelectCommand.Execute(null);
            });

            await Wait.Until(() => list.ParentLocationSearchCriteria != null);
            Assert.Equal("Main Yard", list.ParentLocationSearchCriteria.Name);
            await Wait.Until(() => main.Navigation.ModalStack.Count == 0);
        });

        [Fact]
        public Task Latest_certificate_for_assets_without_certificates_says_so_and_opens_no_file() => Classic(async main =>
        {
            var contents = (MainContentsViewModel)Resolve<IMainContentsViewModel>();
            MobileApp.Domain.Set(Fake<TESSALink.Domain.Themes.IThemeDomainService>.Create((name, args) => name == "GetCurrent" ? TESSALink.Model.Themes.Theme.CreateDefault("tenant::t1") : null).Service);
            var http = (Fake<IHttpRepository>)(object)Resolve<IHttpRepository>();
            // OpenFile calls are counted before the command runs. The assertion below then checks
            // that no new call happened, rather than checking an absolute number.
            var opened = MobileApp.ApplicationManager.Fake.CallsTo("OpenFile").Count();

            // The server answers an empty document when none of the assets has a certificate.
            MobileApp.OnMain(() => contents.NavigationCommand.Execute("getlatestcert"));

            Assert.Contains("Certificate not found.", await MobileApp.AcknowledgeAlert());
            Assert.Equal(opened, MobileApp.ApplicationManager.Fake.CallsTo("OpenFile").Count());
            lock (http.Calls) http.Calls.Clear();
        });
    }
}

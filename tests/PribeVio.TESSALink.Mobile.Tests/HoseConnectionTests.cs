/*
 * Two tests of the hose STS timer screens, each run through the shared MobileApp with a fake timer
 * domain service or a hose string handed straight to the page. The first makes a hose string from
 * a branch location and then adds a hose to it, and the fake finds a string only under the tenant
 * it was made under. The second checks that a started operation's shown time keeps changing after
 * the page has ticked ahead of its loading view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.Locations;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// The hose STS timer's Connect hose page.
    /// </summary>
    public partial class FracLogAndReaderTests
    {
        [Fact]
        public async Task A_hose_connected_to_a_branch_location_goes_on_a_string_looked_up_under_the_one_tenant_it_was_made_under()
        {
            // As the domain service does: a string is found only under the tenant it was made under.
            var made = new List<HoseString>();
            HoseString connectedTo = null;
            // GetOrCreateByLocationId builds a string from args[0] (tenant) and args[1] (location)
            // and numbers ids by count, so the first is "hoseString::0". AddAssetsToHoseString
            // matches both tenant and id, so a tenant other than the one the string was made under
            // leaves connectedTo null.
            var (timer, calls) = Fake<IHoseSTSTimerDomainService>.Create((name, args) =>
            {
                if (name == "GetOrCreateByLocationId")
                {
                    var created = HoseString.CreateNew((string)args[0], (string)args[1], null, null);
                    created.Id = "hoseString::" + made.Count;
                    made.Add(created);
                    return created;
                }
                if (name == "AddAssetsToHoseString")
                    return connectedTo = made.FirstOrDefault(x => x.TenantId == (string)args[0] && x.Id == (string)args[1]);
                return null;
            });
            MobileApp.Domain.Set(timer);
            // This location's tenant is the one the string is made under and must later be looked
            // up under.
            var northYard = Location.CreateNew("tenant::branch", "North Yard");
            northYard.Id = "location::north";
            var page = MobileApp.Create<HoseSTSTimerConnectionListView>();
            MobileApp.Show(page);
            var screen = (HoseSTSTimerConnectionListViewModel)page.BindingContext;
            screen.Asset = Hose("H-7");
            screen.SelectedLocation = northYard;

            // OnMain waits only for the command's synchronous part, so the domain calls may come
            // later.
            MobileApp.OnMain(() => screen.ConnectCommand.Execute(null));

            // The wait ends once the fake has recorded at least one AddAssetsToHoseString call.
            await PastLoadingViews(() => calls.CallsTo("AddAssetsToHoseString").Any());
            // Single fails if no string or several strings were made, and Same fails if the lookup
            // returned null or another string.
            Assert.Same(made.Single(), connectedTo);
        }

        [Fact]
        public async Task A_started_strings_operation_time_keeps_counting_when_the_page_ticked_before_its_string_was_loaded()
        {
            // The operation has a start time five minutes back and no end time, so its elapsed
            // time is already above zero and still running.
            var hose = HoseString.CreateNew("tenant::t1", "location::staging", new string[0], new[] { new HoseStringOperation { StartTime = DateTime.UtcNow.AddMinutes(-5) } });
            hose.Assets = new Model.Assets.Asset[0];
            MobileApp.Show(null);
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<HoseSTSTimerConnectionView>(hose));
            // The page's one-second timer ticks while the loading view is still to show.
            await Task.Delay(1500);

            var screen = (HoseSTSTimerConnectionViewModel)(await MobileApp.Shows<HoseSTSTimerConnectionView>()).BindingContext;

            // The time shown now is kept so that the wait can see it move on, which at one tick a
            // second should happen well within the 5000 ms given.
            var shown = screen.HoseOperationTime;
            await Wait.Until(() => screen.HoseOperationTime != shown, 5000);
        }
    }
}

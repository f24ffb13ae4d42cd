using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>Work run behind the loading screen: a failure is shown and the user is taken back.</summary>
    [Collection(nameof(MobileApp))]
    public class BackgroundProcessingTests
    {
        public BackgroundProcessingTests() => MobileApp.Start();

        [Fact]
        public async Task Failing_work_shows_its_error_and_leaves_the_loading_screen()
        {
            var main = MobileApp.Show(null);

            Task running = null;
            MobileApp.OnMain(() => running = App.BackgroundProcessingService.Run(() => throw new InvalidOperationException("No connection to the server")));
            await running;

            await Wait.Until(() => MobileApp.Top is Views.LoadingView);
            MobileApp.Attach(MobileApp.Top);
            Assert.Contains("No connection to the server", await MobileApp.AcknowledgeAlert());

            // Once the alert is closed the loading screen is left.
            await Wait.Until(() => main.Navigation.NavigationStack.Count == 1 && MobileApp.Top is not Views.LoadingView);
        }
    }
}

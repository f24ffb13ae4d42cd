/*
 * Opens the reader settings screen through the background processing service, with App.TagReader
 * unset and then set, and checks the order of the listed readers and that none is repeated.
 * App.TagReader is static and shared, so each test sets it before navigating.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Mobile.Readers;
using PribeVio.TESSALink.Mobile.Views;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>Select tag reader: the screen lists the readers, the one in use first.</summary>
    [Collection(nameof(MobileApp))]
    public class ReaderSettingsTests
    {
        public ReaderSettingsTests() => MobileApp.Start();

        [Fact]
        public async Task Before_any_reader_is_chosen_the_phone_and_wedge_readers_are_offered()
        {
            // Clearing the shared reader keeps this case independent of what another test left
            // behind.
            App.TagReader = null;
            MobileApp.Show(null);

            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<ReaderSettingsView>());

            var page = await MobileApp.Shows<ReaderSettingsView>();
            var readers = ((ReaderSettingsViewModel)page.BindingContext).ReaderDevices;
            Assert.IsType<NativeReader>(readers[0]);
            Assert.IsType<WedgeReader>(readers[1]);
        }

        [Fact]
        public async Task The_reader_in_use_is_listed_first_and_once()
        {
            MobileApp.Show(null);
            // The reader is set before navigating, so the screen finds it in use when it loads.
            App.TagReader = new WedgeReader(App.ServiceProvider);

            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<ReaderSettingsView>());

            var page = await MobileApp.Shows<ReaderSettingsView>();
            var readers = ((ReaderSettingsViewModel)page.BindingContext).ReaderDevices;
            Assert.Same(App.TagReader, readers[0]);
            Assert.Single(readers.OfType<WedgeReader>());
            // Resetting the static reader lets later tests start with none chosen.
            App.TagReader = null;
        }
    }
}

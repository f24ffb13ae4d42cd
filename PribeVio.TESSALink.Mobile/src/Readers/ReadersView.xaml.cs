/*
 * Code-behind for the page that lists the available tag readers. On each appearance it takes the
 * ReadersViewModel from BindingContext, rebuilds the reader list and copies the state of
 * App.TagReader onto the matching list entry. Pull-to-refresh and the view model's refresh event
 * both rebuild the list, and a selection in the view model becomes App.TagReader. Leaving the page
 * writes the chosen power back to App.TagReader, and ending a slider drag calls Configure on
 * App.TagReader when it is a CyneniaReader.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile;
using PribeVio.TESSALink.Mobile;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Readers;
using Syncfusion.SfPullToRefresh.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Parameters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Readers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadersView : ContentPage
    {
        private readonly PribeVio.Ignite.ViewModels.INavigationService _navigationService;
        private readonly IServiceProvider _serviceProvider;
        private readonly IInstrumentation _instrumentation;
        private ReadersViewModel _readersViewModel;

        public ReadersView(IServiceProvider serviceProvider)
        {
            InitializeComponent();

            Appearing += ReadersView_Appearing;
            Disappearing += ReadersView_Disappearing;

            pullToRefresh.Pulling += PullToRefresh_Pulling;
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            _serviceProvider = serviceProvider ?? throw new TESSALinkException(nameof(serviceProvider));
            _navigationService = App.NavigationService;
            // GetService gives null when IInstrumentation is not registered; each CYNENIA reader
            // constructor would then throw, and ListAvailableReaders turns that into an empty
            // list.
            _instrumentation = (IInstrumentation)_serviceProvider.GetService(typeof(IInstrumentation));


        }



        private void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            // The indicator is set and cleared around the command call, so it shows only while
            // Execute runs.
            pullToRefresh.IsRefreshing = true;
            _readersViewModel.RefreshCommand.Execute(null);
            pullToRefresh.IsRefreshing = false;
        }
        private void PullToRefresh_Pulling(object sender, PullingEventArgs args)
        {
            // Leaving Cancel false lets every pull go on to a refresh.
            args.Cancel = false;
            var progress = args.Progress;
        }

        /// <summary>
        /// The view model is taken from BindingContext, so it must be set before the page appears.
        /// The handlers are removed before being added, so the shared view model holds one of each.
        /// The refresh handler is removed again on Disappearing; the static selection handler stays,
        /// so a connection that ends after the page closed still sets App.TagReader.
        /// </summary>
        private async void ReadersView_Appearing(object sender, EventArgs e)
        {
            _readersViewModel = BindingContext as ReadersViewModel;

            _readersViewModel.OnRefreshReaders -= ReadersViewModel_OnRefreshReaders;
            _readersViewModel.OnRefreshReaders += ReadersViewModel_OnRefreshReaders;
            _readersViewModel.OnTagReaderSelected -= ReadersViewModel_OnTagReaderSelected;
            _readersViewModel.OnTagReaderSelected += ReadersViewModel_OnTagReaderSelected;

            // Awaited so the new list exists before the current reader is matched against it.
            await RefreshReaders();

            if (App.TagReader != null)
            {
                _readersViewModel.SelectedTagReader = App.TagReader;

                // A refresh creates new instances, so the first entry whose Name equals
                // App.TagReader's gets its connection and power state copied; a connected CYNENIA
                // reader therefore shows as connected again when the page reopens.
                foreach (var tagReader in _readersViewModel.TagReaders)
                {
                    if (tagReader.Name == App.TagReader.Name)
                    {
                        tagReader.IsConnected = App.TagReader.IsConnected;
                        tagReader.IsReadyToConfigure = App.TagReader.IsReadyToConfigure;
                        tagReader.MaximumPower = App.TagReader.MaximumPower;
                        tagReader.MinimumPower = App.TagReader.MinimumPower;
                        tagReader.CurrentPower = App.TagReader.CurrentPower;
                        break;
                    }
                }
            }

        }


        /// <summary>
        /// Rebuilds the list whenever the view model raises its refresh event.
        /// </summary>
        private async void ReadersViewModel_OnRefreshReaders()
        {
            await RefreshReaders();
        }

        /// <summary>
        /// Static, so the subscription holds no reference to the page.
        /// </summary>
        private static void ReadersViewModel_OnTagReaderSelected(ITagReader tagReader)
        {
            App.TagReader = tagReader;
        }

        private void ReadersView_Disappearing(object sender, EventArgs e)
        {
            _readersViewModel.OnRefreshReaders -= ReadersViewModel_OnRefreshReaders;

            // Requires a selected reader and a non-null App.TagReader; only configurable readers
            // have their power written back.
            if (_readersViewModel.SelectedTagReader.IsConfigurable)
            {
                foreach (var tagReader in _readersViewModel.TagReaders)
                {
                    if (tagReader.Name == App.TagReader.Name)
                    {
                        // The matched entry's power is copied to both the selection and
                        // App.TagReader; a CyneniaReader setter keeps its old value when the power
                        // is outside its range.
                        App.TagReader.CurrentPower = _readersViewModel.SelectedTagReader.CurrentPower = tagReader.CurrentPower;
                        break;
                    }
                }
            }

        }


        /// <summary>
        /// Order gives the native reader first, then the wedge reader, then any supported CYNENIA
        /// readers. A failed Bluetooth scan yields an empty array, so the first two are always
        /// listed.
        /// </summary>
        private async Task RefreshReaders()
        {
            // A new WedgeReader is created on each refresh, while the native entry is always the
            // single App.NativeReader instance.
            var tagReaders = new List<ITagReader>()
            {
                App.NativeReader,
                new WedgeReader(_serviceProvider)
            };

            tagReaders.AddRange(await CyneniaReader.ListAvailableReaders(_instrumentation));

            // A new collection is assigned instead of the old one being refilled, so bindings see
            // a single property change.
            _readersViewModel.TagReaders = new ObservableCollection<ITagReader>(tagReaders);

        }

        /// <summary>
        /// Configure sends CurrentPower to the device only while the shared connection is open, so
        /// the call does nothing for a disconnected reader.
        /// </summary>
        void Handle_DragCompleted(object sender, Syncfusion.SfRangeSlider.XForms.DragThumbEventArgs e)
        {
            if (App.TagReader is CyneniaReader cyneniaReader)
                cyneniaReader.Configure();
        }
    }
}

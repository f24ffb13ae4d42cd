using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.ViewModels;
using Syncfusion.SfRangeSlider.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace  PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReaderSettingsView 
    {
        /// <summary>
        /// Takes its view model ready-made from the caller; the page does not create or load it.
        /// </summary>
        public ReaderSettingsView(ReaderSettingsViewModel viewModel)
        {
            this.InitializeComponent();
            BindingContext = viewModel;
        }

        private void Handle_DragCompleted(object sender, DragThumbEventArgs e)
        {
            // Only a CyneniaReader is reconfigured when the slider drag ends; for the native and wedge
            // readers, releasing the slider does nothing.
            if (App.TagReader is Readers.CyneniaReader slider)
            {
                slider.Configure();
            }
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }

    /// <summary>
    /// Builds the list of tag readers to choose from. The reader in use is always listed first, and
    /// choosing a row makes it the app-wide reader.
    /// </summary>
    public class ReaderSettingsViewModel : DomainObject, IViewModel
    {
        private readonly IInstrumentation _instrumentation;
        private readonly Ignite.Mobile.NFC.INfcReaderService _nfcReaderService;
        private System.Collections.ObjectModel.ObservableCollection<PribeVio.TESSALink.ViewModels.ITagReader> _readerDevices;
        private PribeVio.TESSALink.ViewModels.ITagReader selectedReaderDevice;
        private bool _isCurrentSelected = true;

        public ReaderSettingsViewModel(IInstrumentation instrumentation, Ignite.Mobile.NFC.INfcReaderService nfcReaderService) 
        {
            _instrumentation = instrumentation;
            _nfcReaderService = nfcReaderService;
            CancelCommand = new AsyncCommand(OnCancel);
            SelectionChangedCommand = new Command<Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs>(OnSelectionChanged);
        }

        public System.Windows.Input.ICommand CancelCommand { get; set; }

        public bool IsCurrentSelected
        {
            get { return _isCurrentSelected; }
            set { SetProperty(ref _isCurrentSelected, value); }
        }
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets the available reader devices.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PribeVio.TESSALink.ViewModels.ITagReader> ReaderDevices
        {
            get { return _readerDevices; }
            set { SetProperty(ref _readerDevices, value); }
        }

        public PribeVio.TESSALink.ViewModels.ITagReader SelectedReaderDevice
        {
            get { return selectedReaderDevice; }
            set { SetProperty(ref selectedReaderDevice, value); }
        }

        /// <summary>
        /// Gets the selections changed command.
        /// </summary>
        public Command<Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs> SelectionChangedCommand { get; set; }

        public async Task Load(params object[] values)
        {
            // Must be set before OnLoadDevices, which puts that reader (if any) at the top of the list.
            SelectedReaderDevice = App.TagReader;

            await this.OnLoadDevices();
        }

        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Loads the available reader devices.
        /// </summary>
        private async Task OnLoadDevices()
        {
            // The list always opens with the current reader at index 0, so the flag is reset on
            // every load.
            this.IsCurrentSelected = true;

            var readerDevices = new List<PribeVio.TESSALink.ViewModels.ITagReader>();
            // The native and wedge readers are always offered, even when no CyneniaReader can be
            // found.
            readerDevices.Add(new Readers.NativeReader(_nfcReaderService, App.NavigationService));
            readerDevices.Add(new Readers.WedgeReader(App.ServiceProvider));

            // Any failure while listing CyneniaReaders is swallowed, so the picker still shows the two
            // built-in readers.
            try
            {
                var devices = await Readers.CyneniaReader.ListAvailableReaders(_instrumentation);
                if (devices != null)
                {
                    foreach (var device in devices)
                        readerDevices.Add(device);
                }
            }
            catch (Exception)
            {
            }

            // Drops any entry with the same name as the current reader before putting the current
            // one at the front, so it is not listed twice. For example, with readers A, B and C
            // and A selected, the list becomes A, B, C. With no reader chosen yet (App.TagReader
            // null) the list stays as found.
            if (this.SelectedReaderDevice != null)
            {
                readerDevices = readerDevices.Where(n => n.Name != this.SelectedReaderDevice.Name).ToList();
                readerDevices.Insert(0, this.SelectedReaderDevice);
            }

            this.ReaderDevices = new System.Collections.ObjectModel.ObservableCollection<PribeVio.TESSALink.ViewModels.ITagReader>(readerDevices);
        }

        private void OnSelectionChanged(Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs item)
        {
            // Only the first newly selected item counts. A deselection with no added item leaves
            // App.TagReader unchanged.
            var addedItem = item.AddedItems.FirstOrDefault();
            if (addedItem is PribeVio.TESSALink.ViewModels.ITagReader tagReader)
            {
                // Connects before the reader is published app-wide, so other code never sees a
                // reader that has not been asked to connect.
                tagReader.Connect();

                App.TagReader = tagReader;
            }                
        }
    }
}

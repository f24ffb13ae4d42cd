/*
 * Drives the attribute search page for an AssetAttributeListViewModel passed in through Load. It
 * writes into that view model's shared AttributeSearchCriteria: a manual entry sets SearchText,
 * runs FilterAttributes and returns to the list, while clear resets the criteria to their
 * defaults. Load must have received the list view model before clear or manual entry run, since
 * both dereference it.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Mobile.Services;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class AssetAttributeSearchViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private AssetAttributeListViewModel _assetAttributeListViewModel;

        public AssetAttributeSearchViewModel(IBackgroundProcessingService backgroundProcessingService)
        {
            _backgroundProcessingService = backgroundProcessingService;
            CancelCommand = new RelayCommandAsync(OnCancel);
            ClearCommand = new RelayCommand(OnClear);
            ManualEntryCommand = new Command<string>(OnManualEntryCommand);
        }

        public AssetAttributeListViewModel AssetAttributeListViewModel
        {
            get
            {
                return _assetAttributeListViewModel;
            }

            set
            {
                SetProperty(ref _assetAttributeListViewModel, value);
            }
        }

        public ICommand CancelCommand { get; set; }

        public ICommand ClearCommand { get; set; }

        public bool IsValid { get; set; }

        public ICommand ManualEntryCommand { get; set; }

        public IAsyncCommand ScanBarcodeCommand { get; set; }

        public IAsyncCommand ScanRfidCommand { get; set; }

        public async Task Load(params object[] values)
        {
            // Anything other than exactly one value leaves the current list view model in place.
            if (values != null && values.Length == 1)
            {
                this.AssetAttributeListViewModel = (AssetAttributeListViewModel)values[0];
            }

        }
        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Restores name filtering and starts-with matching with empty text, and marks the criteria
        /// not dirty. The contains and exact flags are left as they are, but FilterAttributes
        /// checks starts-with first, so it wins. The list is not re-filtered here.
        /// </summary>
        private void OnClear()
        {
            AssetAttributeListViewModel.AttributeSearchCriteria.IsNameFilter = true;
            AssetAttributeListViewModel.AttributeSearchCriteria.IsStartsWithSearchType = true;
            AssetAttributeListViewModel.AttributeSearchCriteria.SearchText = string.Empty;
            AssetAttributeListViewModel.AttributeSearchCriteria.SetIsDirty(false);
        }

        private async void OnManualEntryCommand(string searchCriteria)
        {
            // Empty text makes FilterAttributes show every attribute.
            AssetAttributeListViewModel.AttributeSearchCriteria.SearchText = searchCriteria;
            AssetAttributeListViewModel.FilterAttributes();
            await _backgroundProcessingService.GoBack();
        }
    }
}

namespace PribeVio.TESSALink.Mobile.Views
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Mobile.Components;
    using PribeVio.TESSALink.Mobile.Services;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using PribeVio.TESSALink.ViewModels;
    using PribeVio.TESSALink.ViewModels.Services;

    /// <summary>
    /// The search view model.
    /// </summary>
    public class AssetSearchViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;

        private readonly ICurrentSessionService _currentSessionService;

        private AssetSearchCriteria _assetSearchCriteria = new AssetSearchCriteria();

        private AssetFilterOption[] _assetFilterOptions;

        private AssetSearchOption[] _assetSearchOptions;

        private int _pinnedBadge;

        /// <summary>
        /// Initializes an instance of the <see cref="AssetSearchViewModel"/> class.
        /// </summary>
        public AssetSearchViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentSessionService = currentSessionService;

            ClearFiltersCommand = new RelayCommandAsync(OnClearFilters);
            FilterCommand = new RelayCommandAsync(OnFilter);
            SearchByPinnedCommand = new RelayCommandAsync(OnSearchByPinned);
            LoadAssetSearchOptionsCommand = new RelayCommandAsync(OnLoadAssetSearchOptions);

            LoadAssetFilterOptionsCommand = new RelayCommandAsync(OnLoadAssetFilterOptions);
            ManualEntryCommand = new RelayCommand<string>(OnManualEntryCommand);
            ScanBarcodeCommand = new RelayCommand(OnScanBarcode);
            ScanRfidCommand = new RelayCommandAsync(OnScanRfid);
            SearchByCommand = new RelayCommandAsync(OnSearchBy);
            SearhTypeCommand = new RelayCommandAsync(OnSearchType);

            // Done in the constructor so the badge has a count before the page first appears.
            RefreshBadge();
        }

        /// <summary>
        /// Gets or sets the asset filter options.
        /// </summary>
        public AssetFilterOption[] AssetFilterOptions
        {
            get { return _assetFilterOptions; }
            set { SetProperty(ref _assetFilterOptions, value); }
        }

        /// <summary>
        /// Gets or sets the search criteria.
        /// </summary>
        public AssetSearchCriteria AssetSearchCriteria
        {
            get { return _assetSearchCriteria; }
            set { SetProperty(ref _assetSearchCriteria, value); }
        }

        /// <summary>
        /// Gets or sets the asset search options.
        /// </summary>
        public AssetSearchOption[] AssetSearchOptions
        {
            get { return _assetSearchOptions; }
            set { SetProperty(ref _assetSearchOptions, value); }
        }

        /// <summary>
        /// Gets or sets the command to clear filters.
        /// </summary>
        public ICommand ClearFiltersCommand { get; set; }
     
        /// <summary>
        /// Gets or sets the command to filter.
        /// </summary>
        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating whether the <see cref="IViewModel"/> is valid.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets the command to load the asset filter options.
        /// </summary>
        public ICommand LoadAssetFilterOptionsCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to load the asset search options.
        /// </summary>
        public ICommand LoadAssetSearchOptionsCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to enter a barcode manually.
        /// </summary>
        public ICommand ManualEntryCommand { get; set; }

        /// <summary>
        /// Gets/sets the badge displayed on the pinned navigation icon.
        /// </summary>
        public int PinnedBadge
        {
            get { return _pinnedBadge; }
            set { SetProperty(ref _pinnedBadge, value); }
        }

        /// <summary>
        /// Gets or sets the command to read a barcode.
        /// </summary>
        public ICommand ScanBarcodeCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to read a rfid.
        /// </summary>
        public ICommand ScanRfidCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to select how the search is to be executed.
        /// </summary>
        public ICommand SearchByCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to search by pinned asset.
        /// </summary>
        public ICommand SearchByPinnedCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to select which search type to use for manual entry.
        /// </summary>
        public ICommand SearhTypeCommand { get; set; }

        /// <summary>
        /// Executes the view model's load.
        /// </summary>
        public async Task Load(params object[] values)
        {
            await OnLoadAssetFilterOptions();
            await OnLoadAssetSearchOptions();
        }

        /// <summary>
        /// Called when tags have been read by the HID.
        /// </summary>
        /// <param name="rfids">The array of tags read from the HID.</param>
        public async void OnTagRead(string[] rfids)
        {
            // A null or empty read is ignored, so no search starts without tags.
            if (rfids == null || !rfids.Any())
                return;

            // Barcode and text are cleared so the list page searches by the tags alone.
            AssetSearchCriteria.Barcode = string.Empty;
            AssetSearchCriteria.IsSearchByPinned = false;
            AssetSearchCriteria.Rfids = rfids;
            AssetSearchCriteria.SearchText = string.Empty;

            await _backgroundProcessingService.Navigate<AssetListView>(AssetSearchCriteria);
        }

        /// <summary>
        /// Refreshes the notification badge.
        /// </summary>
        public void RefreshBadge()
        {
            PinnedBadge = _currentSessionService.PinnedAssets.Count;
        }

        private async Task OnClearFilters()
        {
            AssetSearchCriteria.Clear();
        }

        private async Task OnFilter()
        {
            var field = new Field
            {
                DependentRecords = AssetFilterOptions,
                LoadDependentRecordsCommand = LoadAssetFilterOptionsCommand
            };

            await App.BackgroundProcessingService.Navigate<FieldDetails>(
                this, nameof(AssetSearchCriteria) + "." + nameof(AssetSearchCriteria.AssetFilterOption), "Filter By",
                false, false, LoadAssetFilterOptionsCommand, field);
        }

        private async Task OnLoadAssetFilterOptions()
        {
            // Every enum value is offered, less those that need connected services.
            var assetFilterOptions = (AssetFilterOption[])Enum.GetValues(typeof(AssetFilterOption));

            if (!_currentSessionService.UseConnectedServices)
                assetFilterOptions = assetFilterOptions.Where(n => n != AssetFilterOption.CheckedOut).ToArray();

            AssetFilterOptions = assetFilterOptions;
        }

        private async Task OnLoadAssetSearchOptions()
        {
            var searchOptions = (AssetSearchOption[])Enum.GetValues(typeof(AssetSearchOption));

            if (!_currentSessionService.UseConnectedServices)
                searchOptions = searchOptions.Where(n => n != AssetSearchOption.CustomerPo && n != AssetSearchOption.WorkOrderNumber).ToArray();

            AssetSearchOptions = searchOptions;
        }

        private async void OnManualEntryCommand(string searchCriteria)
        {
            AssetSearchCriteria.Barcode = string.Empty;
            AssetSearchCriteria.IsSearchByPinned = false;
            // Null here, unlike Clear which uses an empty array; the list page sees no tag
            // criteria in either case.
            AssetSearchCriteria.Rfids = null;
            AssetSearchCriteria.SearchText = searchCriteria;
            
            await _backgroundProcessingService.Navigate<AssetListView>(AssetSearchCriteria);
        }
        
        private async void OnScanBarcode()
        {
            App.ApplicationManager.HideKeyboard();

            var barcode = await App.TagReader.ReadBarcode();

            // A cancelled or empty scan returns null or empty and starts no search.
            if (string.IsNullOrEmpty(barcode))
                return;

            AssetSearchCriteria.Barcode = barcode;
            AssetSearchCriteria.IsSearchByPinned = false;
            AssetSearchCriteria.Rfids = null;
            AssetSearchCriteria.SearchText = string.Empty;

            await _backgroundProcessingService.Navigate<AssetListView>(AssetSearchCriteria);
        }

        private async Task OnScanRfid()
        {
            App.ApplicationManager.HideKeyboard();
            // Tags read here arrive through App.OnTagRead, which calls OnTagRead while the page is
            // showing.
            await App.TagReader.ReadTag();
        }

        private async Task OnSearchBy()
        {
            var field = new Field
            {
                DependentRecords = AssetSearchOptions,
            };

            await App.BackgroundProcessingService.Navigate<FieldDetails>(
                this, nameof(AssetSearchCriteria) + "." + nameof(AssetSearchCriteria.AssetSearchOption), "Search By",
                false, false, LoadAssetSearchOptionsCommand, field);
        }

        private async Task OnSearchByPinned()
        {
            // With no pinned assets the command does nothing and keeps the current criteria.
            if (_currentSessionService.PinnedAssets.Any())
            {
                // Clear runs first so no earlier text, barcode or filter narrows the pinned list.
                AssetSearchCriteria.Clear();
                AssetSearchCriteria.IsSearchByPinned = true;

                await _backgroundProcessingService.Navigate<AssetListView>(AssetSearchCriteria);
            }
        }

        private async Task OnSearchType()
        {
            await App.BackgroundProcessingService.Navigate<AssetSearchTypeView>(AssetSearchCriteria);
        }
    }
}

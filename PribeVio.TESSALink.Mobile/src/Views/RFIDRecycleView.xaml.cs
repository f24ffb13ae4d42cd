/*
 * Drives a page that reads one RFID tag, looks up the single asset that carries that chip ID and,
 * when confirmed, removes its chip IDs and scraps it. The view binds its view model and forwards
 * App.OnTagRead to it only while the page is showing. The view model moves between an intro, a
 * scanning step and a result, which is either found or not found, using IsShowingFeatureInfo,
 * IsScanning and Asset. Confirm and Cancel step between those states, and the setters of those
 * three properties raise change notifications for the flags and button text derived from them.
 */
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace  PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RFIDRecycleView
	{
        /// <summary>
        /// Takes the view model from the caller and makes it the binding context, which the
        /// Appearing and Disappearing handlers later read back.
        /// </summary>
        public RFIDRecycleView (RFIDRecycleViewModel viewModel)
		{
			InitializeComponent ();
            BindingContext = viewModel;

            // Tag-read forwarding follows the page's visibility, not its lifetime, so a hidden
            // page does not react to scans.
            Appearing += BatchListView_Appearing;
            Disappearing += BatchListView_Disappearing;
        }

        private void BatchListView_Appearing(object sender, EventArgs e)
        {
            App.OnTagRead += (BindingContext as RFIDRecycleViewModel).OnTagRead;
        }

        private void BatchListView_Disappearing(object sender, EventArgs e)
        {
            // Removing the same method detaches it; without this, each return to the page would
            // add another handler and one read would start several searches.
            App.OnTagRead -= (BindingContext as RFIDRecycleViewModel).OnTagRead;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                if (BindingContext is RFIDRecycleViewModel model)
                {
                    // Only a dirty model asks before leaving, and answering no keeps the page
                    // open; either way the pop to the shell root is not animated.
                    if (model.GetIsDirty())
                    {
                        var response = await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?");
                        if (response)
                        {
                            await shell.Navigation.PopToRootAsync(false);
                        }
                    }
                    else
                    {
                        await shell.Navigation.PopToRootAsync(false);
                    }
                }
            }
        }

        private async void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }

    public class RFIDRecycleViewModel : Ignite.ViewModels.ViewModel, IViewModel
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly Ignite.ICurrentUser _currentUser;

        private IAssetProjection _asset;
        private string _chipId;
        private string _errorMessage;
        private bool _isScanning;
        /// <summary>
        /// Starts true, so a new page opens on the intro with Continue on the confirm button.
        /// </summary>
        private bool _isShowingFeatureInfo = true;

        public RFIDRecycleViewModel(ICurrentSessionService currentSessionService, Ignite.ICurrentUser currentUser, Ignite.IDomainServiceProxy domainServiceProxy) : base(currentUser)
        {
            _currentUser = currentUser;
            _currentSessionService = currentSessionService;
            // The connected-services setting is read only here, when the asset service proxy is
            // created.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices(), null);

            CancelCommand = new Ignite.ViewModels.RelayCommandAsync(OnCancel);
            ClearCommand = new Ignite.ViewModels.RelayCommand(OnClear);
            ConfirmCommand = new Ignite.ViewModels.RelayCommandAsync(OnConfirm);
            ScanRfidCommand = new AsyncCommand(OnScanRfid);
        }

        public IAssetProjection Asset
        {
            get { return _asset; }
            set 
            {
                // The extra notifications are needed because IsAssetFound, IsAssetNotFound and
                // ConfirmButtonText are computed from Asset and have no setters of their own.
                SetProperty(ref _asset, value);

                OnPropertyChanged(nameof(this.IsAssetFound));
                OnPropertyChanged(nameof(this.IsAssetNotFound));
                OnPropertyChanged(nameof(this.ConfirmButtonText));
            }
        }
        public ICommand CancelCommand { get; set; }
        public string ChipId
        {
            get => _chipId;
            set { SetProperty(ref _chipId, value); }
        }
        public ICommand ClearCommand { get; set; }

        public string ConfirmButtonText
        {
            get
            {
                if (this.IsShowingFeatureInfo)
                {
                    return "Continue";
                }
                else
                {
                    // For example, after a search with one match (not scanning, Asset set) the
                    // button reads Recycle; with no match or several matches it reads Ok.
                    return this.IsAssetFound ? "Recycle" : "Ok";
                }
            }
        }

        public ICommand ConfirmCommand { get; set; }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public bool IsAssetFound
        {
            // Both flags are false while scanning or on the intro; outside those states exactly
            // one of them is true.
            get { return !this.IsScanning && !this.IsShowingFeatureInfo && this.Asset != null; }
        }

        public bool IsAssetNotFound
        {
            get { return !this.IsScanning && !this.IsShowingFeatureInfo && this.Asset == null; }
        }

        public bool IsScanning
        {
            get { return _isScanning; }
            set 
            {
                SetProperty(ref _isScanning, value);

                OnPropertyChanged(nameof(this.IsAssetFound));
                OnPropertyChanged(nameof(this.IsAssetNotFound));
            }
        }

        public bool IsShowingFeatureInfo
        {
            get { return _isShowingFeatureInfo; }
            set 
            {
                SetProperty(ref _isShowingFeatureInfo, value);

                OnPropertyChanged(nameof(this.IsAssetFound));
                OnPropertyChanged(nameof(this.IsAssetNotFound));
                OnPropertyChanged(nameof(this.ConfirmButtonText));
            }
        }
        public bool IsValid => true;
        public ICommand ScanRfidCommand { get; set; }

        /// <summary>
        /// Does nothing, so the page starts from its field initializers.
        /// </summary>
        public async Task Load(params object[] values)
        {

        }

        /// <summary>
        /// Handler for App.OnTagRead, attached only while the page is visible. Null or empty reads
        /// are ignored, and more than one tag gives a warning with no search.
        /// </summary>
        public async void OnTagRead(string[] rfids)
        {
            if (rfids == null || !rfids.Any())
            {
                return;
            }

            if (rfids.Length > 1)
            {
                await App.AlertService.ShowMessage("Warning", "Multiscan is not avaliable for this feature.");
                return;
            }

            // The single tag becomes ChipId; the criteria match assets whose chipId is in the read
            // array and is not null, joined with And.
            this.ChipId = rfids.First();
            var searchCriteria = SearchCriteria<Asset>.CreateNew();
            searchCriteria.AddItem("chipId", SearchCriteriaOperation.In, rfids, default(object), SearchCriteriaCondition.And);
            searchCriteria.AddItem("chipId", SearchCriteriaOperation.IsNotNull, default(object), default(object), SearchCriteriaCondition.And);
            await this.SearchAssets(searchCriteria);
        }

        /// <summary>
        /// Cancel steps back one state: the intro leaves the page, scanning returns to the intro,
        /// and a result returns to scanning with the chip ID and asset cleared.
        /// </summary>
        private async Task OnCancel()
        {
            if (this.IsShowingFeatureInfo)
            {
                await App.BackgroundProcessingService.GoBack();
            }
            else if (this.IsScanning)
            {
                this.ChipId = string.Empty;
                this.IsScanning = false;
                this.IsShowingFeatureInfo = true;
            }
            else
            {
                this.ChipId = string.Empty;
                this.Asset = null;
                this.IsScanning = true;
            }
        }

        private void OnClear()
        {
            this.ChipId = string.Empty;
            this.ErrorMessage = string.Empty;
            this.Asset = null;
            // Past the intro, clearing goes back to scanning, as Cancel does from a result.
            this.IsScanning = !this.IsShowingFeatureInfo;
            // Nothing is left to discard once the page is back at its start.
            this.SetIsDirty(false);
        }

        /// <summary>
        /// Confirm steps forward: the intro goes to scanning, a not-found result goes back to
        /// scanning, and a found asset is recycled.
        /// </summary>
        private async Task OnConfirm()
        {
            if (this.IsShowingFeatureInfo)
            {
                this.ChipId = string.Empty;
                this.IsShowingFeatureInfo = false;
                this.IsScanning = true;
            }
            else if (this.IsAssetNotFound)
            {
                this.Asset = null;
                this.IsScanning = true;
            }
            else if (this.IsAssetFound)
            {
                // The first delegate makes the service call; the second clears the chip ID and
                // asset and returns to scanning, so the next tag can be read straight after a
                // recycle.
                await App.BackgroundProcessingService.Run(async () =>
                {
                    // The asset is cast to AssetProjection to reach TenantId and Id, and the
                    // single id is wrapped in an array.
                    await _assetDomainService.RemoveChipIdsAndScrap((this.Asset as AssetProjection).TenantId, new[] { (this.Asset as AssetProjection).Id });
                },
                async () =>
                {
                    this.ChipId = string.Empty;
                    this.Asset = null;
                    this.IsScanning = true;
                });
            }
        }

        private async Task OnScanRfid()
        {
            // No result is taken from this call; tags that are found are handled in OnTagRead.
            await App.TagReader.ReadTag();
        }

        private async Task SearchAssets(SearchCriteria<Asset> searchCriteria)
        {
            // Searches within the current user's tenant, passing the four boolean flags as they
            // stand.
            var assets = await _assetDomainService.Search(base.CurrentUser.TenantId, searchCriteria, true, false, false, false);
            // Scanning ends whatever the outcome, which moves the page into its result state.
            this.IsScanning = false;
            // Exactly one match is required: zero or several matches both leave Asset null with an
            // error, so IsAssetNotFound shows and Confirm only returns to scanning.
            if (assets.Length == 0)
            {
                this.ErrorMessage = "Chip ID was not found.";
                this.Asset = null;
            }
            else if (assets.Length > 1)
            {
                this.ErrorMessage = "More than one asset was found with this chip ID.";
                this.Asset = null;
            }
            else
            {
                this.ErrorMessage = string.Empty;
                this.Asset = assets.FirstOrDefault();
            }
        }
    }
}

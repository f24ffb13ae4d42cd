using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views.FracLog;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Home screen of the Shell layout: one tile per job (find assets, my lists, create an asset or
    /// a batch, hose STS timer, RFID recycle, frac log) and a quick search from a scanned barcode
    /// or RFID tag while the home screen is shown.
    /// </summary>
    public class HomeViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly IDomainServiceProxy _domainServiceProxy;

        public HomeViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _domainServiceProxy = domainServiceProxy;
            _backgroundProcessingService = backgroundProcessingService;
            _currentSessionService = currentSessionService;
            _currentUser = currentUser;

            SearchAssetsCommand = new AsyncCommand(() => _backgroundProcessingService.Navigate<AssetSearchView>());
            MyListsCommand = new AsyncCommand(() => _backgroundProcessingService.Navigate<JobListView>());
            CreateAssetCommand = new AsyncCommand(OnCreateAsset);
            CreateBatchCommand = new AsyncCommand(OnCreateBatch);
            HoseSTSTimerCommand = new AsyncCommand(() => _backgroundProcessingService.Navigate<HoseSTSTimerSearchView>());
            RFIDRecycleCommand = new AsyncCommand(() => _backgroundProcessingService.Navigate<RFIDRecycleView>());
            FracLogCommand = new AsyncCommand(() => _backgroundProcessingService.Navigate<WorkOrderSearchView>());
            SupervisorCommand = new AsyncCommand(() => _backgroundProcessingService.Navigate<SupervisorView>());
            SettingsCommand = new AsyncCommand(() => _backgroundProcessingService.Navigate<SettingsView>());
        }

        public bool IsValid => true;

        public ICommand SearchAssetsCommand { get; }
        public ICommand MyListsCommand { get; }
        public ICommand CreateAssetCommand { get; }
        public ICommand CreateBatchCommand { get; }
        public ICommand HoseSTSTimerCommand { get; }
        public ICommand RFIDRecycleCommand { get; }
        public ICommand FracLogCommand { get; }
        public ICommand SupervisorCommand { get; }
        public ICommand SettingsCommand { get; }

        string _userName;
        public string UserName { get => _userName; set => SetProperty(ref _userName, value); }

        string _mode;
        public string Mode { get => _mode; set => SetProperty(ref _mode, value); }

        int _pinnedBadge;
        public int PinnedBadge { get => _pinnedBadge; set => SetProperty(ref _pinnedBadge, value); }

        bool _canUseFracLog;
        /// <summary>Frac log needs the pallet scope; the supervisor screen needs admin-frac-log.</summary>
        public bool CanUseFracLog { get => _canUseFracLog; set => SetProperty(ref _canUseFracLog, value); }

        bool _isSupervisor;
        public bool IsSupervisor { get => _isSupervisor; set => SetProperty(ref _isSupervisor, value); }

        bool _canCreateAsset;
        public bool CanCreateAsset { get => _canCreateAsset; set => SetProperty(ref _canCreateAsset, value); }

        public async Task Load(params object[] values)
        {
            // As the classic home does after sign-in (MainContentsViewModel.LoadDependentRecords): the user's stored
            // preferences become the session's, which Settings and the other screens read.
            var userPreferences = (UserPreferences)await _domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices()).GetPreferences();
            _currentSessionService.SetAutoCopyLastOrderNumberAndPONumber(userPreferences.AutoCopyLastOrderNumberAndPONumber);
            _currentSessionService.SetRememberLastOwnerAndLocation(userPreferences.RememberLastOwnerAndLocation);
            _currentSessionService.SetPreviewCertAsDefault(userPreferences.PreviewCertAsDefault);
            _currentSessionService.SetDateFormatPreference(userPreferences.DateFormatPreference ?? new DateFormatPreference { GeneralDateFormat = "M/d/yyyy", KendoDateFormat = "M/d/yyyy" });
            _currentSessionService.SetPhotoResolution(userPreferences.PhotoResolution);
            _currentSessionService.SetGeolocationAccuracy(userPreferences.GeolocationAccuracy ?? IgniteGeolocationAccuracy.Medium);
            _currentSessionService.SetLanguage(userPreferences.Language);
            await LoadView();
        }

        /// <summary>
        /// Reads what the tiles show from the signed-in user and the session; run again when
        /// App.RefreshHomeView is set.
        /// </summary>
        public async Task LoadView()
        {
            UserName = _currentUser.Name;
            Mode = _currentSessionService.GetUseConnectedServices() ? "Online" : "Offline";
            PinnedBadge = _currentSessionService.PinnedAssets?.Count ?? 0;
            CanCreateAsset = _currentUser.HasScope("create:asset");
            CanUseFracLog = _currentUser.HasScope("browse:pallet");
            IsSupervisor = _currentUser.HasScope("admin-frac-log");

            // Until a reader is picked in Settings, scans use the phone's own camera and NFC, as on the classic main page.
            if (App.NativeReader == null)
            {
                App.NativeReader = new Readers.NativeReader((PribeVio.Ignite.Mobile.NFC.INfcReaderService)App.ServiceProvider.GetService(typeof(PribeVio.Ignite.Mobile.NFC.INfcReaderService)), App.NavigationService);
            }

            if (App.TagReader == null)
            {
                App.TagReader = App.NativeReader;
                if (await App.TagReader.Connect() == false)
                {
                    await App.AlertService.ShowError(App.TranslationService.Translate("UnableToConnectToReaderDevice"));
                }
            }
        }

        private async Task OnCreateAsset()
        {
            if (!_currentUser.HasScope("create:asset"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }
            await _backgroundProcessingService.Navigate<CreateAssetView>();
        }

        private async Task OnCreateBatch()
        {
            if (!_currentUser.HasScope("create:asset"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }
            await _backgroundProcessingService.Navigate<CreateBatchView>();
        }

        /// <summary>
        /// A tag read on the home screen searches the assets carrying those chips.
        /// </summary>
        public async void OnTagRead(string[] rfids)
        {
            if (rfids == null || !rfids.Any())
                return;
            var criteria = new AssetSearchCriteria { Barcode = string.Empty, Rfids = rfids, SearchText = string.Empty };
            await _backgroundProcessingService.Navigate<AssetListView>(criteria);
        }

        /// <summary>
        /// A barcode read on the home screen searches the assets carrying that barcode.
        /// </summary>
        public async void OnBarcodeRead(string barcode)
        {
            if (string.IsNullOrEmpty(barcode))
                return;
            var criteria = new AssetSearchCriteria { Barcode = barcode, Rfids = null, SearchText = string.Empty };
            await _backgroundProcessingService.Navigate<AssetListView>(criteria);
        }
    }
}

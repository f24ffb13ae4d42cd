/*
 * Backs an about screen with read-only display strings (version with build, OS version, Government
 * or Regular user type, Online or Offline mode) and four relay commands. The constructor rejects
 * each null dependency with TESSALinkException, builds the commands, then copies the terms URI
 * from the application options. Clearing asks a yes/no question, then deletes and recreates the
 * temp directory and reports either success or the exception message. Export loads the
 * synchronization view model before awaiting its interactive export, and Close navigates back.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Settings;
using System;
using System.IO;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.About
{
    public class AboutViewModel : ViewModel, IAboutViewModel
    {
        readonly IAlertService _alertService;
        readonly IApplicationContext _applicationContext;
        readonly IApplicationInformation _applicationInformation;
        private readonly IApplicationManager _applicationManager;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly INavigationService _navigationService;
        private readonly ISynchronizeViewModel _synchronizationViewModel;
        private readonly ITranslationService _translationService;
        string _environment;
        string _termsAndConditionsURI;

        public AboutViewModel(IAlertService alertService, 
            ICurrentUser currentUser,
            IApplicationContext applicationContext,
            IApplicationManager applicationManager,
            IApplicationInformation applicationInformation,
            ICurrentSessionService currentSessionService,
            INavigationService navigationService,
            ITranslationService translationService,
            ISynchronizeViewModel synchronizationViewModel) : base(currentUser)
        {
            // currentUser is not checked here; it goes straight to the base constructor.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _applicationContext = applicationContext ?? throw new TESSALinkException(nameof(applicationContext));
            _applicationInformation = applicationInformation ?? throw new TESSALinkException(nameof(applicationInformation));
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _synchronizationViewModel = synchronizationViewModel ?? throw new TESSALinkException(nameof(synchronizationViewModel));

            TermsAndConditionsCommand = new RelayCommand(TermsAndConditions);
            CloseCommand = new RelayCommand(OnClose);
            ClearFolderCommand = new RelayCommand(OnClearFolder);
            ExportCommand = new RelayCommand(OnExport);

            // Copied once. TermsAndConditions rereads the options itself, so setting this property
            // does not change which address is opened.
            TermsAndConditionsURI = _applicationContext.ApplicationOptions.Value.TermsAndConditionsURI;
        }

        /// <summary>
        /// Starts with an empty delegate so it can be invoked without a null check, even with no
        /// subscribers.
        /// </summary>
        public event Action TermsAndConditionsRequested = () => { };
        /// <summary>
        /// Recomputed on every read from CurrentUser.IsGovUser, and no change notification is
        /// raised.
        /// </summary>
        public string ApplicationType { get => CurrentUser.IsGovUser ? "Government" : "Regular"; }
        public RelayCommand ClearFolderCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }
        /// <summary>
        /// The test is inverted: GetUseConnectedServices false gives "Offline" and true gives
        /// "Online". It is read live each time.
        /// </summary>
        public string ConnectionMode { get => !_currentSessionService.GetUseConnectedServices() ? "Offline" : "Online"; }
        public string Environment { get => _environment; set => SetProperty(ref _environment, value); }

        public RelayCommand ExportCommand { get; set; }

        public string OperatingSystemVersion { get => _applicationInformation.OperatingSystemVersion; }

        public RelayCommand TermsAndConditionsCommand { get; protected set; }

        public string TermsAndConditionsURI { get => _termsAndConditionsURI; set => SetProperty(ref _termsAndConditionsURI, value); }

        /// <summary>
        /// Version "3.2" with Build "117" formats as "3.2 (117)".
        /// </summary>
        public string Version { get => $"{_applicationInformation.Version} ({_applicationInformation.Build})"; }

        public void TermsAndConditions()
        {
            // The Uri constructor throws if the configured string is null or is not an absolute
            // URI, and nothing here catches it.
            Uri uri = new Uri(_applicationContext.ApplicationOptions.Value.TermsAndConditionsURI);
            _applicationManager.LaunchWebBrowser(uri);
        }

        /// <summary>
        /// async void, so RelayCommand fires it without awaiting and the prompt runs after the
        /// command call returns.
        /// </summary>
        async void OnClearFolder()
        {
            // A "no" answer skips everything. The prompt text is passed through Translate as a
            // key.
            if(await _alertService.ShowYesNoQuestion(_translationService.Translate("AreYouSureThatYouWantToClearTheTemporaryFolder")))
            {
                try
                {
                    // A missing directory stays missing, and the success message is still shown.
                    if (Directory.Exists(_applicationManager.ApplicationTempDirectory))
                    {
                        Directory.Delete(_applicationManager.ApplicationTempDirectory, true);
                        // Recreated right after the recursive delete so the temp path exists again
                        // afterwards.
                        Directory.CreateDirectory(_applicationManager.ApplicationTempDirectory);
                    }

                    await _alertService.ShowSuccess(_translationService.Translate("TemporaryFolderDeletedSuccessfully"));
                }
                catch (Exception ex)
                {
                    // Errors from the delete, the create or the success alert all show the raw
                    // exception message, untranslated.
                    await _alertService.ShowError(ex.Message);
                } 
            }

        }

        async void OnClose()
        {
            await _navigationService.GoBack();
        }

        async void OnExport()
        {
            // Load runs on every export, before ExportInteractive is awaited.
            _synchronizationViewModel.Load();
            await _synchronizationViewModel.ExportInteractive();            
        }
    }
}

/*
 * Backs the settings screen. Each editable preference mirrors a value held by the current session,
 * and every setter raises the property change and also pushes the new value into the session
 * straight away. The picker option lists are filled only when their load commands run. Load reads
 * the tenant to decide whether the new-UI preview switch is offered. Navigation commands hand off
 * to the app's background processing service. Writing to the user preferences store happens in
 * SaveUserPreferences on the go-back path, so changes made here reach storage through that step.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink;
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Mobile.Services;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using PribeVio.TESSALink.Model.Tenants;
    using PribeVio.TESSALink.Model.UserPreferences;
    using PribeVio.TESSALink.ViewModels;
    using PribeVio.TESSALink.ViewModels.Services;
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using FileSystem = Xamarin.Essentials.FileSystem;
    using CurrentUser = PribeVio.TESSALink.ViewModels.CurrentUser;

    public class SettingsViewModel : DomainObject, IViewModel
    {
        #region Services properties

        private readonly IApplicationInformation _applicationInformation;
        /// <summary>
        /// Held as the concrete CurrentSessionService because the constructor casts the injected
        /// interface, so any other implementation fails with InvalidCastException there.
        /// </summary>
        private readonly CurrentSessionService _currentSessionService;
        /// <summary>
        /// Chosen in the constructor by the session's connected-services flag, and used by Load to
        /// fetch the current tenant.
        /// </summary>
        private readonly ITenantDomainService _tenantDomainService;

        #endregion

        #region Piblic and internal properties

        private bool _autoCopyLastOrderNumberAndPONumber;
        private bool _canPreviewNewUI;
        /// <summary>
        /// Read by CurrentUserEmail and TenantName. TenantName also needs it to be the concrete
        /// CurrentUser type.
        /// </summary>
        private ICurrentUser _currentUser;
        private string _generalDateFormat;
        private IgniteGeolocationAccuracy _geolocationAccuracy;
        private IgniteGeolocationAccuracy[] _geolocationAccuracyOptions;
        private string _language;
        private string[] _languages;
        private PhotoResolution _photoResolution;
        private PhotoResolution[] _photoResolutionOptions;
        private bool _rememberLastOwnerAndLocation;
        private string _tagReaderName;

        private string[] dateFormatPreferenceOptions;
        public bool AutoCopyLastOrderNumberAndPONumber
        {
            get => _autoCopyLastOrderNumberAndPONumber;
            set
            {
                SetProperty(ref _autoCopyLastOrderNumberAndPONumber, value);
                // Runs after SetProperty whether or not the value changed, so the session gets
                // every assignment, including the constructor's echo of its own value.
                _currentSessionService.SetAutoCopyLastOrderNumberAndPONumber(value);
            }
        }

        public bool CanPreviewNewUI
        {
            get => _canPreviewNewUI;
            set => SetProperty(ref _canPreviewNewUI, value);
        }

        public System.Windows.Input.ICommand ConfigureRFIDCommand { get; set; }

        public ICurrentSessionService CurrentSessionService => _currentSessionService;

        public string CurrentUserEmail => _currentUser.Email;

        public string[] DateFormatPreferenceOptions
        {
            get => dateFormatPreferenceOptions;
            set => SetProperty(ref dateFormatPreferenceOptions, value);
        }

        public System.Windows.Input.ICommand DeleteTempFolderCommand { get; set; }

        public string GeneralDateFormat
        {
            get => _generalDateFormat;
            set
            {
                SetProperty(ref _generalDateFormat, value);
                // The session's DateFormatPreference is read and only its GeneralDateFormat is
                // replaced. The whole preference then goes back through SetDateFormatPreference,
                // so its other parts keep their session values.
                DateFormatPreference userPreferences = _currentSessionService.DateFormatPreference;
                userPreferences.GeneralDateFormat = value;
                _currentSessionService.SetDateFormatPreference(userPreferences);
            }
        }

        public IgniteGeolocationAccuracy GeolocationAccuracy
        {
            get => _geolocationAccuracy;
            set
            {
                SetProperty(ref _geolocationAccuracy, value);
                _currentSessionService.SetGeolocationAccuracy(value);
            }
        }

        public IgniteGeolocationAccuracy[] GeolocationAccuracyOptions
        {
            get => _geolocationAccuracyOptions;
            set => SetProperty(ref _geolocationAccuracyOptions, value);
        }

        public System.Windows.Input.ICommand GeolocationAccuracyOptionsCommand { get; set; }

        public System.Windows.Input.ICommand GoBackCommand { get; set; }

        public System.Windows.Input.ICommand GoToAboutViewCommand { get; set; }

        /// <summary>
        /// True when the session is not using connected services.
        /// </summary>
        public bool IsOffline => !_currentSessionService.UseConnectedServices;

        public bool IsValid { get; set; }

        public string Language
        {
            get => _language;
            set
            {
                SetProperty(ref _language, value);
                _currentSessionService.SetLanguage(value);
            }
        }

        public string[] Languages
        {
            get => _languages;
            set => SetProperty(ref _languages, value);
        }
        public System.Windows.Input.ICommand LoadDateFormatPreferenceOptionsCommand { get; set; }
        public System.Windows.Input.ICommand LoadLanguagesCommand { get; set; }
        public PhotoResolution PhotoResolution
        {
            get => _photoResolution;
            set
            {
                SetProperty(ref _photoResolution, value);
                _currentSessionService.SetPhotoResolution(value);
            }
        }

        public PhotoResolution[] PhotoResolutionOptions
        {
            get => _photoResolutionOptions;
            set => SetProperty(ref _photoResolutionOptions, value);
        }

        public System.Windows.Input.ICommand PhotoResolutionOptionsCommand { get; set; }

        public bool RememberLastOwnerAndLocation
        {
            get => _rememberLastOwnerAndLocation;
            set
            {
                SetProperty(ref _rememberLastOwnerAndLocation, value);
                _currentSessionService.SetRememberLastOwnerAndLocation(value);
            }
        }

        public System.Windows.Input.ICommand SyncDataCommand { get; set; }

        public string TagReaderName
        {
            get => _tagReaderName;
            set => SetProperty(ref _tagReaderName, value);
        }

        /// <summary>
        /// Casts to the concrete CurrentUser to reach TenantName, so a different ICurrentUser
        /// implementation throws InvalidCastException here.
        /// </summary>
        public string TenantName => ((CurrentUser)_currentUser).TenantName;

        /// <summary>
        /// Joins the two values as "version (build)", for example Version "A" and Build "B" give "A
        /// (B)".
        /// </summary>
        public string Version => _applicationInformation.Version + " (" + _applicationInformation.Build + ")";

        #endregion

        public SettingsViewModel(IApplicationInformation applicationInformation, ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy, ICurrentUser currentUser)
        {
            // A null applicationInformation throws TESSALinkException carrying the parameter name.
            // The other arguments are not checked here.
            this._applicationInformation = applicationInformation ?? throw new TESSALinkException(nameof(applicationInformation));
            // Must be assigned before any property setter below, because those setters write
            // straight into this service.
            this._currentSessionService = (CurrentSessionService)currentSessionService;
            this._currentUser = currentUser;
            // The tenant proxy follows the session's connected-services flag, so the tenant lookup
            // in Load uses the same mode as the session.
            this._tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(currentSessionService.GetUseConnectedServices());

            // Seeds each bound property from the session through its setter. Each setter also
            // writes back to the session, so these lines echo the current values into it.
            this.AutoCopyLastOrderNumberAndPONumber = this._currentSessionService.AutoCopyLastOrderNumberAndPONumber;
            this.GeneralDateFormat = this._currentSessionService.DateFormatPreference.GeneralDateFormat;
            this.GeolocationAccuracy = this._currentSessionService.GeolocationAccuracy;
            this.Language = this._currentSessionService.Language;
            this.PhotoResolution = this._currentSessionService.PhotoResolution;
            this.RememberLastOwnerAndLocation = this._currentSessionService.RememberLastOwnerAndLocation;

            // Each command wraps a private async handler. The option-list commands fill their
            // arrays on demand rather than at construction.
            this.ConfigureRFIDCommand = new AsyncCommand(OnConfigureRFID);
            this.DeleteTempFolderCommand = new AsyncCommand(OnDeleteTempFolderCommand);
            this.GeolocationAccuracyOptionsCommand = new AsyncCommand(OnLoadGeolocationAccuracyOptions);
            this.GoBackCommand = new AsyncCommand(this.OnGoBack);
            this.GoToAboutViewCommand = new AsyncCommand(this.OnGoToAboutView);
            this.LoadLanguagesCommand = new AsyncCommand(OnLoadLanguages);
            this.LoadDateFormatPreferenceOptionsCommand = new AsyncCommand(OnLoadDateFormatPreferenceOptions);
            this.PhotoResolutionOptionsCommand = new AsyncCommand(OnLoadPhotoResolutionOptions);
            this.SyncDataCommand = new AsyncCommand(OnSyncData);
        }

        public async Task Load(params object[] values)
        {
            ITenant tenant = await this._tenantDomainService.GetById(this._currentUser.TenantId);
            // The values argument is ignored. A null tenant, null Settings or UseOnlyNewMobileUI
            // false all give CanPreviewNewUI true, and only UseOnlyNewMobileUI true gives false.
            this.CanPreviewNewUI = !(tenant?.Settings?.UseOnlyNewMobileUI ?? false);
        }

        private async Task OnConfigureRFID()
        {
            await App.BackgroundProcessingService.Navigate<ReaderSettingsView>();
        }

        private async Task OnDeleteTempFolderCommand()
        {
            // Nothing is touched unless the user answers yes.
            if (await App.AlertService.ShowYesNoQuestion("Are you sure that you want to clear the Temporary Folder?"))
            {
                try
                {
                    // When the directory is missing, nothing is deleted or created, yet the
                    // success message below is still shown.
                    if (Directory.Exists(App.ApplicationManager.ApplicationTempDirectory))
                    {
                        // Deletes recursively and then recreates the empty directory, so the temp
                        // path exists again afterwards.
                        Directory.Delete(App.ApplicationManager.ApplicationTempDirectory, true);
                        Directory.CreateDirectory(App.ApplicationManager.ApplicationTempDirectory);
                    }
                    await App.AlertService.ShowSuccess("Temporary Folder deleted successfully.");
                }
                catch (Exception ex)
                {
                    // Any failure from the delete or recreate is shown to the user by its message
                    // and is not rethrown.
                    await App.AlertService.ShowError(ex.Message);
                }
            }
        }

        private async Task OnGoBack()
        {
            // Preferences are saved before leaving the page. If saving throws, the GoBack call
            // below is not reached.
            await this.SaveUserPreferences();
            await App.BackgroundProcessingService.GoBack();
        }

        private async Task OnGoToAboutView()
        {
            await App.BackgroundProcessingService.Navigate<AboutView>();
        }

        private async Task OnLoadDateFormatPreferenceOptions()
        {
            // Fixed .NET date format patterns. For example "yyyy-MM-dd" renders year, month and
            // day separated by dashes.
            this.DateFormatPreferenceOptions = new string[] { "M/d/yyyy", "MM/dd/yyyy", "dd/MM/yyyy", "yyyy-MM-dd" };
        }

        private async Task OnLoadGeolocationAccuracyOptions()
        {
            // Every defined value of the enum, as returned by Enum.GetValues.
            this.GeolocationAccuracyOptions = (IgniteGeolocationAccuracy[])Enum.GetValues(typeof(IgniteGeolocationAccuracy));
        }

        private async Task OnLoadLanguages()
        {
            // Fixed culture names for the picker. The chosen one reaches the session through the
            // Language setter.
            this.Languages = new string[] { "en-US", "pt-BR" };
        }

        private async Task OnLoadPhotoResolutionOptions()
        {
            // Every defined PhotoResolution value, filled when the view asks for the options.
            this.PhotoResolutionOptions = (PhotoResolution[])Enum.GetValues(typeof(PhotoResolution));
        }

        private async Task OnSyncData()
        {
            await App.BackgroundProcessingService.Navigate<SyncOfflineDataView>();
        }

        /// <summary>
        /// Reads the stored preferences and writes them only when one of the compared fields
        /// differs from the session.
        /// </summary>
        private async Task SaveUserPreferences()
        {
            // Here the proxy is picked by the session's current application mode, whereas the
            // constructor picks the tenant service by the connected-services flag.
            IUserPreferencesDomainService userPreferencesDomainService = App.DomainServiceProxy
                .GetServiceProxy<IUserPreferencesDomainService>(this.CurrentSessionService.CurrentApplicationMode.Mode);
                
            // Cast to the concrete UserPreferences to reach its chained setters and Id.
            UserPreferences userPreferences = (UserPreferences)await userPreferencesDomainService.GetPreferences();

            // Six fields are compared. CanPreviewNewUI and TagReaderName are neither compared nor
            // written, so changing only them causes no save.
            if (this.CurrentSessionService.AutoCopyLastOrderNumberAndPONumber != userPreferences.AutoCopyLastOrderNumberAndPONumber 
                || this.CurrentSessionService.DateFormatPreference.GeneralDateFormat != userPreferences.DateFormatPreference.GeneralDateFormat
                || this.CurrentSessionService.GeolocationAccuracy != userPreferences.GeolocationAccuracy
                || this.CurrentSessionService.Language != userPreferences.Language
                || this.CurrentSessionService.RememberLastOwnerAndLocation != userPreferences.RememberLastOwnerAndLocation
                || this.CurrentSessionService.PhotoResolution != userPreferences.PhotoResolution)
            {
                // PhotoResolution is assigned directly while the rest go through chained setters.
                // The whole DateFormatPreference is passed, not just GeneralDateFormat.
                userPreferences.PhotoResolution = this.CurrentSessionService.PhotoResolution;
                userPreferences
                    .SetAutoCopyLastOrderNumberAndPONumber(this.CurrentSessionService.AutoCopyLastOrderNumberAndPONumber)
                    .SetDateFormat(this.CurrentSessionService.DateFormatPreference)
                    .SetGeolocationAccuracy(this.CurrentSessionService.GeolocationAccuracy)
                    .SetLanguage(this.CurrentSessionService.Language)
                    .SetRememberLastOwnerAndLocation(this.CurrentSessionService.RememberLastOwnerAndLocation);

                // A null or empty Id means no stored record yet, so one is created. Otherwise the
                // existing record is updated under its Id.
                if (string.IsNullOrEmpty(userPreferences.Id))
                    await userPreferencesDomainService.CreateNew(userPreferences);
                else
                    await userPreferencesDomainService.Update(userPreferences.Id, userPreferences);
            }
        }
    }
}

using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Settings
{
    public class SettingsViewModel : ViewModel, ISettingsViewModel
    {
        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        private readonly IClientSynchronizationDomainService _clientSynchronizationDomainService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        private string _filterCriteria;
        private bool _autoCopyLastOrderNumberAndPONumber;
        private ObservableCollection<Culture> _cultures;
        private ICurrentUser _currentUser;
        private bool _dateFormatPreferenceChanged;
        private ObservableCollection<DateFormatPreference> _dateFormatPreferences;
        private ObservableCollection<IgniteGeolocationAccuracy> _geolocationAccuracyOptions;
        private bool _languageChanged;
        private bool _previewCertAsDefault;
        private bool _rememberLastOwnerAndLocation;
        private Culture _selectedCulture;
        private DateFormatPreference _selectedDateFormatPreference;
        private IgniteGeolocationAccuracy _selectedGeolocationAccuracy;
        private PhotoResolution _photoResolution;
        private Model.UserPreferences.UserPreferences _userPreferences;
        private ApplicationSpecificSelectiveSynchronizationOptions applicationSpecificSelectiveSynchronizationOptions;
        private bool isSelectiveSyncEnabled;
        private bool isSelectiveSyncVisible;
        private ObservableCollection<ILocation> locations;
        private ObservableCollection<OwnerAndLocationNode> nodes;
        private ObservableCollection<OwnerAndLocationNode> originalNodes;
        private ObservableCollection<IdNameValueObject> owners;

        public event Action<bool> Completed = e => { };

        /// <summary>
        /// This is the primary constructor for the SettingsViewModel.
        /// </summary>
        public SettingsViewModel(ICurrentUser currentUser, IAlertService alertService, ITranslationService translationService,
                                 INavigationService navigationService, ILoadingService loadingService,
                                 IApplicationManager applicationManager, ICurrentSessionService currentSessionService,
                                 IClientSynchronizationDomainService clientSynchronizationDomainService, IDomainServiceProxy domainServiceProxy)
            : base(currentUser)
        {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            _clientSynchronizationDomainService = clientSynchronizationDomainService ?? throw new TESSALinkException(nameof(clientSynchronizationDomainService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));

            SelectLanguageCommand = new RelayCommand(OnSelectLanguage);
            SelectDateFormatCommand = new RelayCommand(OnSelectDateFormat);
            SaveCommand = new RelayCommand(OnSave);
            CancelCommand = new RelayCommand(OnCancel);
            CloseCommand = new RelayCommand(OnCancel);
            ClearStartDateCommand = new RelayCommand(OnClearStartDate);
            FilterCommand = new RelayCommand(OnFilter);
        }

        public ApplicationSpecificSelectiveSynchronizationOptions ApplicationSpecificSelectiveSynchronizationOptions { get => applicationSpecificSelectiveSynchronizationOptions; set => SetProperty(ref applicationSpecificSelectiveSynchronizationOptions, value); }

        public bool AutoCopyLastOrderNumberAndPONumber
        {
            get => _autoCopyLastOrderNumberAndPONumber;
            set => SetProperty(ref _autoCopyLastOrderNumberAndPONumber, value);
        }

        public PhotoResolution PhotoResolution
        {
            get => _photoResolution;
            set => SetProperty(ref _photoResolution, value);
        }

        public RelayCommand CancelCommand { get; set; }

        public ObservableCollection<Culture> Cultures
        {
            get => _cultures;
            set => SetProperty(ref _cultures, value);
        }

        public ObservableCollection<DateFormatPreference> DateFormatPreferences
        {
            get => _dateFormatPreferences;
            set => SetProperty(ref _dateFormatPreferences, value);
        }

        public RelayCommand ClearStartDateCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }

        public RelayCommand FilterCommand { get; set; }

        public ObservableCollection<IgniteGeolocationAccuracy> GeolocationAccuracyOptions => new ObservableCollection<IgniteGeolocationAccuracy>(Enum.GetValues(typeof(IgniteGeolocationAccuracy)).Cast<IgniteGeolocationAccuracy>().ToList().ToArray());

        public ObservableCollection<PhotoResolution> ResolutionOptions => new ObservableCollection<PhotoResolution>(Enum.GetValues(typeof(PhotoResolution)).Cast<PhotoResolution>().ToList().OrderBy(x => x.ToString()).ToArray());

        public bool IsSelectiveSyncEnabled { get => isSelectiveSyncEnabled; set => SetProperty(ref isSelectiveSyncEnabled, value); }

        public bool IsSelectiveSyncVisible { get => isSelectiveSyncVisible; set => SetProperty(ref isSelectiveSyncVisible, value); }

        public ObservableCollection<ILocation> Locations { get => locations; set => SetProperty(ref locations, value); }

        public ObservableCollection<OwnerAndLocationNode> Nodes { get => nodes; set => SetProperty(ref nodes, value); }

        public ObservableCollection<OwnerAndLocationNode> OriginalNodes { get => originalNodes; set => SetProperty(ref originalNodes, value); }

        public ObservableCollection<IdNameValueObject> Owners { get => owners; set => SetProperty(ref owners, value); }

        public bool PreviewCertAsDefault
        {
            get => _previewCertAsDefault;
            set => SetProperty(ref _previewCertAsDefault, value);
        }

        public bool RememberLastOwnerAndLocation
        {
            get => _rememberLastOwnerAndLocation;
            set => SetProperty(ref _rememberLastOwnerAndLocation, value);
        }

        public RelayCommand SaveCommand { get; set; }

        public RelayCommand SelectDateFormatCommand { get; set; }

        public Culture SelectedCulture
        {
            get => _selectedCulture;
            set
            {
                if (value != null)
                {
                    if (value?.CultureCode != _translationService.LocalCulture)
                    {
                        _languageChanged = true;
                    }
                }

                SetProperty(ref _selectedCulture, value);
            }
        }

        public DateFormatPreference SelectedDateFormatPreference
        {
            get => _selectedDateFormatPreference;
            set
            {
                if (value != null)
                {
                    if (value?.GeneralDateFormat != _selectedDateFormatPreference?.GeneralDateFormat)
                    {
                        _dateFormatPreferenceChanged = true;
                    }
                }

                SetProperty(ref _selectedDateFormatPreference, value);
            }
        }

        public IgniteGeolocationAccuracy SelectedGeolocationAccuracy
        {
            get => _selectedGeolocationAccuracy;
            set => SetProperty(ref _selectedGeolocationAccuracy, value);
        }

        public RelayCommand SelectLanguageCommand { get; set; }

        public bool SynchronizeMetadata { get; set; }

        public Model.Users.User User { get; set; }

        public string FilterCriteria
        {
            get => _filterCriteria;
            set => SetProperty(ref _filterCriteria, value);
        }

        public async void Load()
        {
            await _loadingService.ShowLoadingPopup();

            _languageChanged = false;
            Cultures = SetLanguages();

            _dateFormatPreferenceChanged = false;
            DateFormatPreferences = SetDateFormatPreferences();

            switch (_applicationManager.LoginType)
            {
                case LoginType.OfflineAndSync:
                    IsSelectiveSyncEnabled = true;
                    IsSelectiveSyncVisible = true;
                    break;

                case LoginType.Offline:
                    IsSelectiveSyncEnabled = false;
                    IsSelectiveSyncVisible = true;
                    break;

                case LoginType.Online:
                    IsSelectiveSyncEnabled = false;
                    IsSelectiveSyncVisible = false;
                    break;
            }

            try
            {
                _userPreferences = (Model.UserPreferences.UserPreferences)await _domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices(), null).GetPreferences();

                if (_userPreferences.Culture == null)
                {
                    SelectedCulture = Cultures.FirstOrDefault();
                }
                else
                {
                    SelectedCulture = Cultures.FirstOrDefault(x => x.CultureCode.ToLower().Contains(_userPreferences?.Culture.ToLower() ?? _translationService.LocalCulture.ToLower()));
                }

                AutoCopyLastOrderNumberAndPONumber = _userPreferences.AutoCopyLastOrderNumberAndPONumber;
                RememberLastOwnerAndLocation = _userPreferences.RememberLastOwnerAndLocation;
                PreviewCertAsDefault = _userPreferences.PreviewCertAsDefault;
                SelectedDateFormatPreference = DateFormatPreferences.FirstOrDefault(x => x.GeneralDateFormat == _userPreferences.DateFormatPreference?.GeneralDateFormat);
                PhotoResolution = _userPreferences.PhotoResolution;
                SelectedGeolocationAccuracy = _userPreferences.GeolocationAccuracy ?? IgniteGeolocationAccuracy.High;

                await LoadData();

                LoadOwnerAndLocationNodes(_userPreferences.SynchronizationOptions);

                if (_userPreferences.SynchronizationOptions == null)
                {
                    ApplicationSpecificSelectiveSynchronizationOptions = new ApplicationSpecificSelectiveSynchronizationOptions();

                    if (_userPreferences.SynchronizationOptions == null)
                    {
                        _userPreferences.SynchronizationOptions = ApplicationSpecificSelectiveSynchronizationOptions;
                    }
                }
                else
                {
                    ApplicationSpecificSelectiveSynchronizationOptions = _userPreferences.SynchronizationOptions;
                }
            }
            catch (Exception exception)
            {
                _alertService.ShowError(exception.Message);
            }

            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }

        private DateFormatPreference GetFormatDate(string generalDateFormat)
        {
            switch (generalDateFormat)
            {
                case "dd/MM/yyyy":
                case "MM/dd/yyyy":
                case "yyyy-MM-dd":
                    return new DateFormatPreference { GeneralDateFormat = generalDateFormat, KendoDateFormat = generalDateFormat };
                default:
                    break;
            }

            return null;
        }

        private ObservableCollection<string> GetSelectedLocations(IEnumerable<OwnerAndLocationNode> locations)
        {
            var returnValue = new List<string>();

            foreach (var item in locations)
            {
                if (item.IsSelected)
                {
                    returnValue.Add(item.Id);
                }

                var childValue = GetSelectedLocations(item.Children);

                if (childValue != null && childValue.Any())
                {
                    returnValue.AddRange(childValue);
                }
            }

            return new ObservableCollection<string>(returnValue);
        }

        private async Task LoadData()
        {
            var owners = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetCustomersBranchesAndEcoCircleParticipants(_currentUser.TenantId);

            Owners = new ObservableCollection<IdNameValueObject>(owners.Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)));

            var locationEntities = await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).GetCustomerBranchAndEcoCircleParticipantLocations(_currentUser.TenantId);

            Locations = new ObservableCollection<ILocation>(locationEntities);
        }

        private void LoadLocationNodes(OwnerAndLocationNode locationNode)
        {
            var childLocations = Locations.Where(x => x.ParentLocationId == locationNode.Id);

            if (childLocations != null && childLocations.Any())
            {
                foreach (var item in childLocations)
                {
                    var node = new OwnerAndLocationNode()
                    {
                        Id = item.Id,
                        Name = item.Name,
                        Type = "location"
                    };

                    LoadLocationNodes(node);
                    if (_userPreferences?.SynchronizationOptions?.LocationIds != null && _userPreferences.SynchronizationOptions.LocationIds.Contains(node.Id))
                    {
                        node.IsSelected = true;
                    }
                    locationNode.Children.Add(node);
                }
            }
        }

        private void LoadOwnerAndLocationNodes(ApplicationSpecificSelectiveSynchronizationOptions applicationSpecificSelectiveSynchronizationOptions)
        {
            ObservableCollection<OwnerAndLocationNode> nodes = new ObservableCollection<OwnerAndLocationNode>();

            if (owners != null && owners.Any() && locations != null && locations.Any())
            {
                foreach (var owner in owners)
                {
                    var node = new OwnerAndLocationNode()
                    {
                        Id = owner.Id,
                        Name = owner.Name,
                        Type = "owner"
                    };

                    var ownerLocations = Locations.Where(x => x.TenantId == owner.Id && string.IsNullOrEmpty(x.ParentLocationId));

                    if (ownerLocations != null && ownerLocations.Any())
                    {
                        foreach (var item in ownerLocations)
                        {
                            var child = new OwnerAndLocationNode()
                            {
                                Id = item.Id,
                                Name = item.Name,
                                Type = "location"
                            };

                            LoadLocationNodes(child);

                            if (applicationSpecificSelectiveSynchronizationOptions != null && applicationSpecificSelectiveSynchronizationOptions.LocationIds != null
                                && applicationSpecificSelectiveSynchronizationOptions.LocationIds.Any() && applicationSpecificSelectiveSynchronizationOptions.LocationIds.Contains(child.Id))
                            {
                                child.IsSelected = true;
                            }

                            node.Children.Add(child);
                        }
                    }

                    if (applicationSpecificSelectiveSynchronizationOptions != null && applicationSpecificSelectiveSynchronizationOptions.OwnerIds != null
                         && applicationSpecificSelectiveSynchronizationOptions.OwnerIds.Any() && applicationSpecificSelectiveSynchronizationOptions.OwnerIds.Contains(node.Id))
                    {
                        node.IsSelected = true;
                    }

                    nodes.Add(node);
                }
            }

            Nodes = nodes;
            OriginalNodes = Nodes;
        }

        private void OnCancel()
        {
            Completed(false);

            _navigationService.GoBack();
        }

        private void OnClearStartDate()
        {
            if (ApplicationSpecificSelectiveSynchronizationOptions != null)
            {
                ApplicationSpecificSelectiveSynchronizationOptions.StartDate = null;
            }
        }

        private async void OnSave()
        {
            if (_userPreferences == null)
            {
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowError(_translationService.Translate("Initialsyncnotcompleted.Pleasesyncbeforecontinuing"));

                return;
            }

            _userPreferences.AutoCopyLastOrderNumberAndPONumber = AutoCopyLastOrderNumberAndPONumber;
            _userPreferences.PreviewCertAsDefault = PreviewCertAsDefault;
            _userPreferences.RememberLastOwnerAndLocation = RememberLastOwnerAndLocation;
            _userPreferences.DateFormatPreference = SelectedDateFormatPreference;
            _userPreferences.PhotoResolution = PhotoResolution;
            _userPreferences.GeolocationAccuracy = SelectedGeolocationAccuracy;
            if (originalNodes != null && _userPreferences.SynchronizationOptions != null && ApplicationSpecificSelectiveSynchronizationOptions != null)
            {
                _userPreferences.SynchronizationOptions.LocationIds = GetSelectedLocations(originalNodes.SelectMany(x => x.Children));

                var ownerIds = originalNodes.Where(x => x.IsSelected && x.Type == "owner").Select(x => x.Id);

                if (ownerIds != null && ownerIds.Any())
                {
                    _userPreferences.SynchronizationOptions.OwnerIds = new ObservableCollection<string>(ownerIds);
                }
                else
                {
                    _userPreferences.SynchronizationOptions.OwnerIds = new ObservableCollection<string>();
                }

                _userPreferences.SynchronizationOptions.StartDate = ApplicationSpecificSelectiveSynchronizationOptions.StartDate;
            }

            if (_languageChanged)
            {
                if (SelectedCulture.CultureCode == "en-US")
                {
                    _userPreferences.SetCulture("us");
                }
                else
                {
                    _userPreferences.SetCulture(SelectedCulture.CultureCode);
                }
            }

            try
            {
                if (string.IsNullOrEmpty(_userPreferences.Id))
                {
                    await _domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices()).CreateNew(_userPreferences);
                }
                else
                {
                    await _domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices()).Update(_userPreferences.Id, _userPreferences);

                    _currentSessionService.SetAutoCopyLastOrderNumberAndPONumber(_userPreferences.AutoCopyLastOrderNumberAndPONumber);
                    _currentSessionService.SetPreviewCertAsDefault(_userPreferences.PreviewCertAsDefault);
                    _currentSessionService.SetRememberLastOwnerAndLocation(_userPreferences.RememberLastOwnerAndLocation);
                    _currentSessionService.SetDateFormatPreference(_userPreferences.DateFormatPreference);
                    _currentSessionService.SetPhotoResolution(_userPreferences.PhotoResolution);
                    _currentSessionService.SetGeolocationAccuracy(_userPreferences.GeolocationAccuracy ?? IgniteGeolocationAccuracy.High);
                }
            }
            catch (Exception exception)
            {
                await _alertService.ShowError(exception.Message);

                return;
            }

            if (_languageChanged)
            {
                _languageChanged = false;
                await _alertService.ShowSuccess(_translationService.Translate("Restarttheapplicationtochangethelanguage"));
            }
            else if (_dateFormatPreferenceChanged)
            {
                await _alertService.ShowSuccess(_translationService.Translate("Restarttheapplicationtochangethedateformat"));
            }
            else
            {
                await _alertService.ShowSuccess(_translationService.Translate("SettingsSaved"));
            }

            await _navigationService.GoBack();
            Completed(true);
        }

        private void OnSelectDateFormat()
        {
            if (!string.IsNullOrEmpty(SelectedDateFormatPreference?.GeneralDateFormat))
            {
                _dateFormatPreferenceChanged = true;
            }
        }

        private void OnSelectLanguage()
        {
            if (!string.IsNullOrEmpty(SelectedCulture?.CultureCode))
            {
                _languageChanged = true;
            }
        }

        private ObservableCollection<DateFormatPreference> SetDateFormatPreferences()
        {
            return new ObservableCollection<DateFormatPreference>
            {
                GetFormatDate("dd/MM/yyyy"),
                GetFormatDate("MM/dd/yyyy"),
                GetFormatDate("yyyy-MM-dd")
            };
        }

        private ObservableCollection<IgniteGeolocationAccuracy> SetGeolocationAccuracyOptions()
        {
            return new ObservableCollection<IgniteGeolocationAccuracy>
            (Enum.GetValues(typeof(IgniteGeolocationAccuracy)).Cast<IgniteGeolocationAccuracy>().ToList().ToArray());
        }

        private ObservableCollection<Culture> SetLanguages()
        {
            return new ObservableCollection<Culture>
            {
                new Culture("en-US", "English"),
#if DEBUG
                new Culture("mi-NZ", "Māori (Aotearoa)"),
#endif
                new Culture("es-MX", "Español (México)"),
                new Culture("nn-NO", "Norwegian Nynorsk (Norway)"),
                new Culture("pt-BR", "Português (Brasil)")
            };
        }

        private void OnFilter()
        {
            if (string.IsNullOrEmpty(_filterCriteria))
            {
                Nodes = new ObservableCollection<OwnerAndLocationNode>(OriginalNodes.Select(x => x).ToArray());
                return;
            }

            Nodes = new ObservableCollection<OwnerAndLocationNode>(MatchByName(OriginalNodes, _filterCriteria));
        }

        private OwnerAndLocationNode[] MatchByName(IEnumerable<OwnerAndLocationNode> items, string filterCriteria)
        {
            IEnumerable<OwnerAndLocationNode> matched = new List<OwnerAndLocationNode>();

            foreach (var node in items)
            {
                if (node.Name.ToLowerInvariant().Contains(_filterCriteria.ToLowerInvariant()))
                {
                    matched = matched.Append(node);
                }
                else if (node.Children.Count() > 0)
                {
                    matched = matched.Union(MatchByName(node.Children, filterCriteria));
                }
            }

            return matched.ToArray();
        }
    }
}

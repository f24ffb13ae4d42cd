/*
 * Drives the synchronization settings screen: it runs a data sync or first sync through the client
 * synchronization service, tracks progress counters for display, and exports local changes to a
 * file for the selected tenants. A run starts in Synchronize or FirstSync, which check internet
 * access and IsRunning, attach handlers to the service's events and await the service call. Status
 * reports then add up counts until a Completed report resets them, clears IsRunning and raises
 * SyncCompleted. Load builds the tenant list from the static MainContentsViewModel.AllTenants that
 * LoadDependentRecords fills; when that list is empty it marks a first sync, so the Completed
 * report reloads the list. The operation and change id last reported are saved to the local user
 * profile, and the next Synchronize reads them back to choose which branches to push or pull and
 * which change to resume from.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Settings
{
  public class SynchronizeViewModel : ViewModel, ISynchronizeViewModel
  {
    /// <summary>
    /// Each event starts with an empty handler, so the class can invoke these events directly,
    /// without a null check, even when no one has subscribed.
    /// </summary>
    public event Action<bool> DataSyncCompleted = e => { };

    public event Action MassActionCompleted = () => { };

    public event Action OnReplicationStarted = () => { };

    public event Action OnReplicationStopped = () => { };

    public event Action<bool> SyncCompleted = e => { };

    public event Action<bool> SyncStarted = e => { };

    public SynchronizeViewModel(
      INavigationService navigationService,
      ICurrentSessionService currentSessionService,
      ICurrentUser currentUser,
      IDomainServiceProxy domainServiceProxy,
      IFileReplicationDomainService fileReplicationDomainService,
      IClientSynchronizationDomainService clientSynchronizationDomainService,
      IAlertService alertService,
      IApplicationManager applicationManager,
      ITranslationService translationService,
      ILoginService loginService,
      ILoadingService loadingService,
      IUserProfileService userProfileService)
      : base(currentUser)
    {
      // Every dependency is checked for null in turn, and a missing one throws TESSALinkException
      // carrying the parameter name.
      _loginService = loginService ??
        throw new TESSALinkException(nameof(loginService));
      _loadingService = loadingService ??
        throw new TESSALinkException(nameof(loadingService));
      _navigationService = navigationService ??
        throw new TESSALinkException(nameof(navigationService));
      _alertService = alertService ??
        throw new TESSALinkException(nameof(alertService));
      _applicationManager = applicationManager ??
        throw new TESSALinkException(nameof(applicationManager));

      _clientSynchronizationDomainService =
        clientSynchronizationDomainService ??
        throw new TESSALinkException(nameof(clientSynchronizationDomainService));
      _currentSessionService = currentSessionService ??
        throw new TESSALinkException(nameof(currentSessionService));
      _domainServiceProxy = domainServiceProxy ??
        throw new TESSALinkException(nameof(domainServiceProxy));
      _fileReplicationDomainService = fileReplicationDomainService ??
        throw new TESSALinkException(nameof(fileReplicationDomainService));
      _translationService = translationService ??
        throw new TESSALinkException(nameof(translationService));
      _userProfileService = userProfileService ??
        throw new TESSALinkException(nameof(userProfileService));

      // The commands are created here, before anything can set CanSynchronize, because that setter
      // calls SynchronizeCommand and needs it to exist.
      SynchronizeCommand = new RelayCommandAsync(Synchronize);
      CloseCommand = new RelayCommand(OnClose);
      ExportCommand = new RelayCommand(OnExport);
    }

    public bool CanSynchronize
    {
      get => _canSynchronize;
      set
      {
        SetProperty(ref _canSynchronize, value);
        // Tells any control bound to SynchronizeCommand to query its enabled state again after the
        // flag changes.
        SynchronizeCommand.RaiseCanExecuteChanged();
      }
    }

    public RelayCommand CloseCommand { get; protected set; }

    /// <summary>
    /// The data replication counters are written only by the status handlers, which add each
    /// report's numbers to them and set them back to zero on Completed.
    /// </summary>
    public ulong DataReplicationCompletedDocuments
    {
      get => _dataReplicationCompletedDocuments;
      set => SetProperty(ref _dataReplicationCompletedDocuments, value);
    }

    public string DataReplicationStatus
    {
      get => _dataReplicationStatus;
      set => SetProperty(ref _dataReplicationStatus, value);
    }

    public ulong DataReplicationTotalDocuments
    {
      get => _dataReplicationTotalDocuments;
      set => SetProperty(ref _dataReplicationTotalDocuments, value);
    }

    public RelayCommand ExportCommand { get; protected set; }

    /// <summary>
    /// The file replication counters and status are only reset to zero and "Stopped" when a run
    /// starts.
    /// </summary>
    public ulong FileReplicationCompletedDocuments
    {
      get => _fileReplicationCompletedDocuments;
      set => SetProperty(ref _fileReplicationCompletedDocuments, value);
    }

    public string FileReplicationStatus
    {
      get => _fileReplicationStatus;
      set => SetProperty(ref _fileReplicationStatus, value);
    }

    public ulong FileReplicationTotalDocuments
    {
      get => _fileReplicationTotalDocuments;
      set => SetProperty(ref _fileReplicationTotalDocuments, value);
    }

    /// <summary>
    /// Load sets this from the saved profile, and a Completed status report sets it to true.
    /// </summary>
    public bool HasEverSynchronized
    {
      get => _hasEverSynchronized;
      set => SetProperty(ref _hasEverSynchronized, value);
    }

    public bool HasSelectedAll
    {
      get => _hasSelectedAll;
      set
      {
        // Setting the flag copies the value onto every listed tenant, so false deselects them all.
        // With a null or empty list, only the flag itself changes.
        SetProperty(ref _hasSelectedAll, value);

        var hasSelections = TenantsToSynchronize != null && TenantsToSynchronize.Any();

        if(hasSelections)
        {
          foreach(var tenantToSynchronize in TenantsToSynchronize)
            tenantToSynchronize.IsSelected = value;
        }
      }
    }

    public bool IsRunning
    {
      get => _isRunning;
      set => SetProperty(ref _isRunning, value);
    }

    /// <summary>
    /// Built from the public Synchronize overload, which reads the user's saved preferences before
    /// starting the run.
    /// </summary>
    public RelayCommandAsync SynchronizeCommand { get; set; }

    public ObservableCollection<TenantToSynchronize> TenantsToSynchronize
    {
      get => _tenantsToSynchronize;
      set => SetProperty(ref _tenantsToSynchronize, value);
    }
    public async Task<string> Export()
    {
      // The export channel list always starts with Tenant.Any, followed by the ids of the selected
      // tenants. If nothing is selected, the loop is skipped and only Tenant.Any is exported.
      var selectedChannels = new List<string>() { Tenant.Any };
      var synchronizedTenants = TenantsToSynchronize.Where(x => x.IsSelected).Select(x => x.TenantId).ToArray();
      selectedChannels.AddRange(synchronizedTenants);

      foreach (var synchronizedTenant in synchronizedTenants)
      {
        var accessibleBranches = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
                .GetCustomersAndBranches(synchronizedTenant);

        // Each selected tenant adds its customers and branches, leaving out its own id because it
        // is already in the list.
        selectedChannels.AddRange(accessibleBranches.Where(n => n.Id != synchronizedTenant).Select(n => n.Id));

        var allAccessibleParticipants = await _domainServiceProxy.GetServiceProxy<IEcoCircleDomainService>(_currentSessionService.GetUseConnectedServices())
                .GetAllParticipants(synchronizedTenant);

        // Union returns the distinct items of the list followed by the new participants. For
        // example, with A selected, branches {A, B} and participants {B, C}, the list becomes
        // [Any, A, B, C].
        selectedChannels = selectedChannels.Union(allAccessibleParticipants).ToList();
      }

      // Changes are exported for the current user's tenant, using the application's base and temp
      // directories, and restricted to the channels gathered above. The returned value is the path
      // of the exported file.
      return await _clientSynchronizationDomainService.ExportChanges(CurrentUser.TenantId, _applicationManager.ApplicationBaseDirectory, _applicationManager.ApplicationTempDirectory, selectedChannels.ToArray());
    }

    public async Task ExportInteractive()
    {
      await _loadingService.ShowLoadingPopup();

      string exportedFileFullName;

      try
      {
        exportedFileFullName = await Export();
      }
      catch (Exception ex)
      {
        // On failure the loading popup is hidden before the error is shown, and the method
        // returns, so no success message appears and no file is opened.
        await _loadingService.HideLoadingPopup();
        await _alertService.ShowError($"There was an error during export. Please try again.\r\nError: {ex.Message}");
        return;
      }

      await _loadingService.HideLoadingPopup();

      // The success message is shown even if the export returned an empty name. The file is opened
      // only when a name was returned, and the name must be an absolute path for the Uri to be
      // built.
      await _alertService.ShowSuccess("File exported successfully!");

      if (!string.IsNullOrEmpty(exportedFileFullName))
      {
        _applicationManager.OpenFile(new Uri(exportedFileFullName, UriKind.Absolute));
      }
    }

    /// <summary>
    /// Runs the first synchronization of the current tenant. It applies the same internet and
    /// IsRunning checks and the same reset of file counters as the private Synchronize.
    /// </summary>
    public async void FirstSync()
    {
      if (!_applicationManager.HasInternet)
      {
        await _alertService.ShowError(_translationService.Translate("DeviceIsNotConnectedToTheInternetPleaseConnectToTheInternetBeforeTryingToSyncAgain"));
        return;
      }

      // A run already in progress makes this a no-op, so two syncs never share the counters or the
      // event handlers.
      if (IsRunning)
        return;

      IsRunning = true;
      CanSynchronize = false;

      FileReplicationTotalDocuments = 0;
      FileReplicationCompletedDocuments = 0;
      FileReplicationStatus = _translationService.Translate("Stopped");

      OnReplicationStarted();

      // Registers the current tenant as synchronized for this authentication provider before the
      // run starts.
      _loginService.AddSynchronizedTenants(CurrentUser.AuthenticationProviderId, CurrentUser.TenantId);

      // Both handlers here are new lambdas, so they are removed again once the run has ended;
      // left attached, later status reports would run every copy and add each count more than once.
      Action dataSynchronizationReady = () =>
      {
        DataSyncCompleted(true);
        // Once the data is ready, IsRunning stays true; only a Completed report or an exception
        // sets it to false.
        IsRunning = true;
      };

      Action<SynchronizationStatus, int, int> synchronizationStatusReported = async (SynchronizationStatus synchronizationStatus, int changeCount, int total) =>
      {
        DataReplicationStatus = synchronizationStatus.ToString();
        // Counts accumulate across reports until Completed arrives, where they are reset to
        // zero; for example reports of (10, 50) then (5, 0) show 15 of 50.
        DataReplicationCompletedDocuments = DataReplicationCompletedDocuments + (ulong)changeCount;
        DataReplicationTotalDocuments = DataReplicationTotalDocuments + (ulong)total;

        if (synchronizationStatus == SynchronizationStatus.Completed)
        {
          DataReplicationCompletedDocuments = 0;
          DataReplicationTotalDocuments = 0;

          // After a first sync completes, the tenant, attribute, manufacturer and tag caches are
          // cleared, so later reads fetch the newly synchronized data.
          _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
                    .ClearCache();
          _domainServiceProxy.GetServiceProxy<IAttributeDomainService>(_currentSessionService.GetUseConnectedServices())
                    .ClearCache();
          _domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(_currentSessionService.GetUseConnectedServices())
                    .ClearCache();
          _domainServiceProxy.GetServiceProxy<ITagDomainService>(_currentSessionService.GetUseConnectedServices())
                    .ClearCache();

          OnReplicationStopped();

          // If Load found no tenants, this reloads the list now that data exists. The flag is
          // cleared first, so the reload happens only once.
          if (firstSync)
          {
            firstSync = false;

            Load();
          }

          HasEverSynchronized = true;
          // This runs after any reload, so every tenant in the refreshed list ends up deselected
          // through the HasSelectedAll setter.
          HasSelectedAll = false;
          IsRunning = false;

          SyncCompleted(true);
        }
      };

      _clientSynchronizationDomainService.DataSynchronizationReady += dataSynchronizationReady;
      _clientSynchronizationDomainService.SynchronizationStatusReported += synchronizationStatusReported;

      try
      {
        await _clientSynchronizationDomainService.FirstSync(CurrentUser.TenantId);
      }
      catch (Exception ex)
      {
        // A failed first sync raises both completion events with false and frees IsRunning, so
        // another run can start.
        DataSyncCompleted(false);
        SyncCompleted(false);
        IsRunning = false;

        await _alertService.ShowError($"There was an error during sync. Please try again.\r\nError: {ex.Message}");
      }

      // The handlers are detached on success and on failure alike, because both paths reach this
      // point.
      _clientSynchronizationDomainService.DataSynchronizationReady -= dataSynchronizationReady;
      _clientSynchronizationDomainService.SynchronizationStatusReported -= synchronizationStatusReported;
    }

    /// <summary>
    /// Rebuilds the tenant selection list from the user's local profile; without a profile, nothing
    /// is changed.
    /// </summary>
    public void Load()
    {
      // load the user profile
      _userProfile = _userProfileService.GetProfile(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);

      if (_userProfile == null)
        return;

      HasEverSynchronized = _userProfile.HasEverSynchronizedData;

      // These assignments write the backing fields directly instead of going through the
      // properties, so SetProperty is not called for them.
      _dataReplicationStatus = _translationService.Translate("Stopped");
      _fileReplicationStatus = _translationService.Translate("Stopped");

      ICollection<TenantToSynchronize> synchronizedTenants = null;

      if (MainContentsViewModel.AllTenants != null && MainContentsViewModel.AllTenants.Count > 0)
      {
        // Only entries whose id equals the current tenant are kept, sorted by name, and each one
        // starts selected.
        synchronizedTenants = MainContentsViewModel.AllTenants
          .Where(x => x.Id == CurrentUser.TenantId)
          .OrderBy(x => x.Name)
          .Select(x => new TenantToSynchronize
          {
            IsSelected = x.Id == CurrentUser.TenantId,
            TenantId = x.Id,
            TenantName = x.Name
          }).ToArray();
      }
      else
      {
        // With no known tenants, the tenant cache is cleared and firstSync is set, so the next
        // Completed status report calls Load again.
        _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
                .ClearCache();

        firstSync = true;

        synchronizedTenants = new TenantToSynchronize[] { new TenantToSynchronize
        {
              IsSelected = true,
              TenantId = CurrentUser.TenantId,
              TenantName = _translationService.Translate("MyTenant")
        }
        };
      }

      // The property is replaced with a new collection, not filled in place, so bindings receive
      // the new list through SetProperty.
      TenantsToSynchronize = new ObservableCollection<TenantToSynchronize>(synchronizedTenants);
    }

    /// <summary>
    /// Fills the static lookup lists on MainContentsViewModel, each sorted by name; AllTenants
    /// filled here is the list Load reads. Without a local profile, it returns before loading
    /// anything.
    /// </summary>
    public async Task LoadDependentRecords()
    {
      _userProfile = _userProfileService.GetProfile(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);

      if (_userProfile == null)
        return;

      var synchronizedTenants = _userProfile.SynchronizedTenants;

      // Each service call is awaited in turn, and its results are copied into a new
      // ObservableCollection, replacing the previous collection.
      MainContentsViewModel.Attributes = new ObservableCollection<Model.Attributes.Attribute>((await _domainServiceProxy.GetServiceProxy<IAttributeDomainService>
        (_currentSessionService.GetUseConnectedServices())
        .GetAll(true)).Cast<Model.Attributes.Attribute>().OrderBy(x => x.Name).ToArray());
      MainContentsViewModel.Tags = new ObservableCollection<TenantIdNameValueObject>((await _domainServiceProxy
        .GetServiceProxy<ITagDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(true))
        .Select(x => TenantIdNameValueObject.CreateNew(x.Id, x.Name, CurrentUser.TenantId))
        .OrderBy(x => x.Name).ToArray());
      MainContentsViewModel.Manufacturers = new ObservableCollection<IdNameValueObject>((await _domainServiceProxy
        .GetServiceProxy<IManufacturerDomainService>(_currentSessionService.GetUseConnectedServices())
        .GetAll(true))
        .Select(x => IdNameValueObject.CreateNew(x.Id, x.Name))
        .OrderBy(x => x.Name).ToArray());
      // Customers and branches of the current tenant are named after their corporate contact.
      MainContentsViewModel.AllTenants = new ObservableCollection<IdNameValueObject>((await _domainServiceProxy
        .GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
        .GetCustomersAndBranches(CurrentUser.TenantId))
        .Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name))
        .OrderBy(x => x.Name).ToArray());
      // Context holds only the branches of the current tenant, fetched with the extra flag set to
      // true.
      MainContentsViewModel.Context = new ObservableCollection<IdNameValueObject>((await _domainServiceProxy
        .GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
        .GetBranches(CurrentUser.TenantId, true))
        .Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name))
        .OrderBy(x => x.Name).ToArray());
    }

    public async void OnClose()
    {
      // Closing raises SyncCompleted with false before navigating back.
      SyncCompleted(false);
      await _navigationService.GoBack();
    }

    public async void OnSynchronizationCurrentOperationReported(SynchronizationCurrentOperation synchronizationCurrentOperation, string serverChangeId)
    {
      // Without a local profile there is nothing to save the resume point to.
      var profile = _userProfileService.GetProfile(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);

      if (profile == null)
        return;

      // Stores the current operation and server change id. The next Synchronize reads them to
      // choose branches and the change id to resume from.
      profile.SynchronizationCurrentOperation = synchronizationCurrentOperation;
      profile.SynchronizationCurrentChangeId = serverChangeId;

      await _userProfileService.SaveLocalUserProfile(profile);
    }

    /// <summary>
    /// Does the same counting and Completed handling as FirstSync's status lambda, but without
    /// clearing caches. Synchronize attaches it as a method group and leaves it attached after the
    /// run.
    /// </summary>
    public void OnSynchronizationStatusReported(SynchronizationStatus synchronizationStatus, int changeCount, int total)
    {
      DataReplicationStatus = synchronizationStatus.ToString();
      DataReplicationCompletedDocuments = DataReplicationCompletedDocuments + (ulong)changeCount;
      DataReplicationTotalDocuments = DataReplicationTotalDocuments + (ulong)total;

      if (synchronizationStatus == SynchronizationStatus.Completed)
      {
        DataReplicationCompletedDocuments = 0;
        DataReplicationTotalDocuments = 0;

        OnReplicationStopped();

        if (firstSync)
        {
          firstSync = false;
          Load();
        }

        HasEverSynchronized = true;
        HasSelectedAll = false;
        IsRunning = false;

        SyncCompleted(true);
      }
    }

    /// <summary>
    /// Lets code outside this class raise SyncCompleted, since a C# event can only be invoked from
    /// inside its declaring class.
    /// </summary>
    public void RaiseSyncCompleted(bool completed)
    {
      SyncCompleted(completed);
    }

    public async Task Synchronize()
    {
      var userPrefs = await _domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices()).GetPreferences();

      ApplicationSpecificSelectiveSynchronizationOptions applicationSpecificSelectiveSynchronizationOptions;

      // Saved synchronization options are used unchanged. Without them, the run includes metadata
      // documents and owners limited to the current tenant.
      if (userPrefs.SynchronizationOptions != null)
      {
        applicationSpecificSelectiveSynchronizationOptions = userPrefs.SynchronizationOptions;
      }
      else
      {
        applicationSpecificSelectiveSynchronizationOptions = new ApplicationSpecificSelectiveSynchronizationOptions()
        {
          IncludeMetadataDocuments = true,
          OwnerIds = new ObservableCollection<string>() { CurrentUser.TenantId }
        };
      }

      await Synchronize(applicationSpecificSelectiveSynchronizationOptions);
    }

    public async Task SynchronizeMetadata()
    {
      // Only IncludeMetadataDocuments is set here; no owner ids are given, unlike the default
      // options in Synchronize.
      var applicationSpecificSelectiveSynchronizationOptions = new ApplicationSpecificSelectiveSynchronizationOptions()
      {
        IncludeMetadataDocuments = true
      };

      await Synchronize(applicationSpecificSelectiveSynchronizationOptions);
    }

    #region Private Methods

    private bool _canSynchronize;
    private ulong _dataReplicationCompletedDocuments;
    private string _dataReplicationStatus;
    private ulong _dataReplicationTotalDocuments;
    private ulong _fileReplicationCompletedDocuments;
    private string _fileReplicationStatus;
    private ulong _fileReplicationTotalDocuments;
    private bool _hasEverSynchronized;
    private bool _hasSelectedAll;
    private bool _isRunning;
    private string[] _selectedChannels;
    private ObservableCollection<TenantToSynchronize> _tenantsToSynchronize;
    private ITranslationService _translationService;
    private UserProfile _userProfile;
    private readonly IAlertService _alertService;
    private readonly IApplicationManager _applicationManager;
    private readonly IClientSynchronizationDomainService _clientSynchronizationDomainService;
    private readonly ICurrentSessionService _currentSessionService;
    private readonly IDomainServiceProxy _domainServiceProxy;
    private readonly IFileReplicationDomainService _fileReplicationDomainService;
    private readonly ILoadingService _loadingService;
    private readonly ILoginService _loginService;
    private readonly INavigationService _navigationService;
    private readonly IUserProfileService _userProfileService;
    private bool firstSync;

    private async void OnExport()
    {
      await ExportInteractive();
    }

    private async Task Synchronize(ApplicationSpecificSelectiveSynchronizationOptions applicationSpecificSelectiveSynchronizationOptions)
    {
      // The internet check comes before any state changes, so an offline attempt leaves IsRunning
      // and the counters as they were.
      if (!_applicationManager.HasInternet)
      {
        await _alertService.ShowError(_translationService.Translate("DeviceIsNotConnectedToTheInternetPleaseConnectToTheInternetBeforeTryingToSyncAgain"));
        return;
      }

      if (IsRunning)
        return;

      IsRunning = true;
      CanSynchronize = false;

      FileReplicationTotalDocuments = 0;
      FileReplicationCompletedDocuments = 0;
      FileReplicationStatus = _translationService.Translate("Stopped");

      OnReplicationStarted();

      _loginService.AddSynchronizedTenants(CurrentUser.AuthenticationProviderId, CurrentUser.TenantId);

      // The profile is read fresh here because OnSynchronizationCurrentOperationReported saves the
      // latest operation and change id to it during a run.
      var profile = _userProfileService.GetProfile(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);

      var selectiveBranchIds = new List<SynchronizationBranchOptions>();

      if (profile != null)
      {
        // The branch list follows the saved operation: an interrupted push resumes only the push
        // of the current tenant, an interrupted pull only its pull, and Completed, PullGlobal or any
        // other value pushes every channel and pulls the current tenant.
        switch (profile.SynchronizationCurrentOperation)
        {
          case SynchronizationCurrentOperation.Completed:
            selectiveBranchIds.Add(new SynchronizationBranchOptions(Tenant.Any, SynchronizationOperation.Push));
            selectiveBranchIds.Add(new SynchronizationBranchOptions(CurrentUser.TenantId, SynchronizationOperation.Pull));
            break;
          case SynchronizationCurrentOperation.PushSpecific:
            selectiveBranchIds.Add(new SynchronizationBranchOptions(CurrentUser.TenantId, SynchronizationOperation.Push));
            break;
          case SynchronizationCurrentOperation.PullSpecific:
            selectiveBranchIds.Add(new SynchronizationBranchOptions(CurrentUser.TenantId, SynchronizationOperation.Pull));
            break;
          case SynchronizationCurrentOperation.PullGlobal:
            selectiveBranchIds.Add(new SynchronizationBranchOptions(Tenant.Any, SynchronizationOperation.Push));
            selectiveBranchIds.Add(new SynchronizationBranchOptions(CurrentUser.TenantId, SynchronizationOperation.Pull));
            break;
          default:
            selectiveBranchIds.Add(new SynchronizationBranchOptions(Tenant.Any, SynchronizationOperation.Push));
            selectiveBranchIds.Add(new SynchronizationBranchOptions(CurrentUser.TenantId, SynchronizationOperation.Pull));
            break;
        }
      }
      else
      {
        // Without a profile, the run pushes every channel and pulls the current tenant, the same
        // as a completed previous run.
        selectiveBranchIds.Add(new SynchronizationBranchOptions(Tenant.Any, SynchronizationOperation.Push));
        selectiveBranchIds.Add(new SynchronizationBranchOptions(CurrentUser.TenantId, SynchronizationOperation.Pull));
      }

      // This lambda is removed again once the run has ended, so DataSyncCompleted fires once per
      // run and not once per run ever started.
      Action dataSynchronizationReady = () =>
      {
        DataSyncCompleted(true);
        IsRunning = true;
      };
      _clientSynchronizationDomainService.DataSynchronizationReady += dataSynchronizationReady;

      // Removing the method-group delegate before adding it keeps exactly one subscription.
      // Delegates built from the same method and target are equal, so repeated runs do not stack
      // handlers.
      _clientSynchronizationDomainService.SynchronizationStatusReported -= OnSynchronizationStatusReported;
      _clientSynchronizationDomainService.SynchronizationStatusReported += OnSynchronizationStatusReported;

      _clientSynchronizationDomainService.SynchronizationCurrentOperationReported -= OnSynchronizationCurrentOperationReported;
      _clientSynchronizationDomainService.SynchronizationCurrentOperationReported += OnSynchronizationCurrentOperationReported;

      try
      {
        // A first sync (PullGlobal) restarts with no change id; any other saved operation resumes from the
        // stored server change id, and a missing profile passes null for both.
        await _clientSynchronizationDomainService.Synchronize(
          CurrentUser.TenantId,
          profile?.SynchronizationCurrentOperation == SynchronizationCurrentOperation.PullGlobal ? null : profile?.SynchronizationCurrentChangeId,
          applicationSpecificSelectiveSynchronizationOptions.Build(),
          null,
          selectiveBranchIds.ToArray());
      }
      catch (Exception ex)
      {
        // On failure, both completion events report false and IsRunning is cleared. On success,
        // IsRunning is cleared only when a Completed status report arrives.
        DataSyncCompleted(false);
        SyncCompleted(false);
        IsRunning = false;

        await _alertService.ShowError($"There was an error during sync. Please try again.\r\nError: {ex.Message}");
      }

      // Only the ready lambda is detached; the status and operation handlers stay subscribed until
      // the next run swaps them.
      _clientSynchronizationDomainService.DataSynchronizationReady -= dataSynchronizationReady;

      // The screen navigates back after every run, whether it succeeded or failed.
      await _navigationService.GoBack();
    }

    #endregion Private Methods
  }
}

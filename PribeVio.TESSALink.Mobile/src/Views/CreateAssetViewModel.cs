/*
 * Runs a step-by-step wizard that creates an asset, either from scratch or from a chosen asset
 * template, and can attach the new asset to a job task. Choosing a path opens a chain of
 * FieldDetails editors through App.BackgroundProcessingService: owner, then location, then asset
 * ID, then the description (from scratch only). The complete and cancel commands of each editor
 * call back into this class to open the next or the previous step. After those steps, the
 * Show...Question properties reveal the serial-number, barcode/chip and pin questions one at a
 * time, and setters clear any dependent answers when an earlier answer changes. Load must run
 * first to pick the branch and owners, and OnCreate saves the asset and then resets the form
 * through OnClear.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using System.Linq;
using System.Windows.Input;
using CurrentUser = PribeVio.Ignite.ICurrentUser;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Holds every answer of the wizard as a notifying property. The setters, not the commands, do
    /// most of the sequencing: turning a choice on can clear later answers and start the next
    /// navigation on a background task.
    /// </summary>
    public class CreateAssetViewModel : DomainObject, IViewModel
    {
        /// <summary>
        /// Backing field for Chips. Writing it directly skips SetProperty, so ChipString and the
        /// Show...Question properties would not be re-notified.
        /// </summary>
        public string[] _chips;

        private readonly IAssetDomainService _assetDomainService;

        private readonly ICurrentSessionService _currentSessionService;

        private readonly CurrentUser _currentUser;

        private readonly IJobDomainService _jobDomainService;

        private readonly ILocationDomainService _locationDomainService;

        /// <summary>
        /// Starts as an empty collection, so the location field always gets a non-null list.
        /// OnLoadLocations replaces it with a new collection instead of filling this one.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<IdNameValueObject> _locations = new System.Collections.ObjectModel.ObservableCollection<IdNameValueObject>();

        /// <summary>
        /// Starts empty, and OnLoadOwners leaves it unchanged when the customer search returns
        /// nothing, so it never becomes null through that method.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<IdNameValueObject> _owners = new System.Collections.ObjectModel.ObservableCollection<IdNameValueObject>();

        private readonly ITagDomainService _tagDomainService;

        private readonly ITenantDomainService _tenantDomainService;

        private bool _addBarcode;

        private bool _addChip;

        private string _assetNumber;

        private IAssetTemplate _assetTemplate;

        private string _barcode;

        private IdNameValueObject _branch;

        /// <summary>
        /// Filled once by OnLoadBranches. Later calls skip the service while the array has items.
        /// </summary>
        private IdNameValueObject[] _branches;

        private bool _copyAssetNumberToSerialNumber;

        private bool _createAssetFromScratch;

        private bool _createAssetFromTemplate;

        private string _description;

        private bool _doNotAddChipBarcode;

        private bool _doNotCopyAssetNumberToSerialNumber;

        private bool _doNotPin;

        private bool _hasContext;

        private IdNameValueObject _location;

        private MyJob _myJob;

        private MyJobTask _myJobTask;

        private IdNameValueObject _owner;

        private bool _pin;

        /// <summary>
        /// Asset under construction in OnCreate. It is replaced by each service result, and the
        /// continuation of OnCreate reads it to navigate to the saved asset.
        /// </summary>
        private Asset asset;

        /// <summary>
        /// The asset, location, tag and tenant proxies follow the session's connected-services
        /// setting, while the job proxy is requested with true in every case. Each command maps to
        /// one private handler, and the field editors receive these commands as their complete and
        /// cancel callbacks.
        /// </summary>
        public CreateAssetViewModel(ICurrentSessionService currentSessionService, CurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _currentUser = currentUser;
            _currentSessionService = currentSessionService;
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(true, null);
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _tagDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(currentSessionService.GetUseConnectedServices(), null);

            CancelCommand = new RelayCommandAsync(OnCancel);
            ClearCommand = new RelayCommand(OnClear);
            CreateCommand = new RelayCommandAsync(OnCreate);
            GoBackCommand = new RelayCommandAsync(OnGoBack);
            LoadBranchesCommand = new RelayCommandAsync(OnLoadBranches);
            LoadLocationsCommand = new AsyncCommand(OnLoadLocations);
            LoadOwnersCommand = new AsyncCommand(OnLoadOwners);
            LocationSelected = new RelayCommandAsync(OnLocationSelected);
            OwnerSelected = new RelayCommandAsync(OnOwnerSelected);
            SearchAssetTemplateCommand = new RelayCommandAsync(OnSearchAssetTemplateCommand);

            AssetNumberCancelCommand = new RelayCommandAsync(OnAssetNumberCancel);
            AssetNumberCompleteCommand = new RelayCommandAsync(OnAssetNumberComplete);
            BarcodeChipsCancelCommand = new RelayCommandAsync(OnBarcodeChipsCancel);
            DescriptionCancelCommand = new RelayCommandAsync(OnDescriptionCancel);
            LocationCancelCommand = new RelayCommandAsync(OnLocationCancel);
            OwnerCancelCommand = new RelayCommandAsync(OnOwnerCancel);
            SelectChipsCommand = new RelayCommand<string[]>(OnSelectChips);
        }

        /// <summary>
        /// Choosing to add a barcode discards any entered barcode, chips and pin answer, then opens
        /// the Barcode field editor. That editor is given BarcodeChipsCancelCommand for both of its
        /// cancel slots, so backing out resets the barcode/chip question.
        /// </summary>
        public bool AddBarcode
        {
            get
            {
                return _addBarcode;
            }
            set
            {
                // The guard keeps a repeated true from reopening the editor. Setting it to false
                // only stores and notifies.
                if (value != _addBarcode)
                {
                    SetProperty(ref _addBarcode, value, "AddBarcode");
                    if (value)
                    {
                        // clear related
                        Barcode = null;
                        Chips = null;
                        Pin = false;
                        DoNotPin = false;

                        // open
                        System.Threading.Tasks.Task.Run(async () =>
                        {
                            await App.BackgroundProcessingService.Navigate<FieldDetails>(this, "Barcode", "Barcode", true, false, null, new Field(), false, false, null, BarcodeChipsCancelCommand, BarcodeChipsCancelCommand);
                        });
                    }
                }

                // Raised outside the change check, so every assignment refreshes the barcode/chip
                // question, even one that changes nothing.
                OnPropertyChanged("ShowBarcodeChipQuestion");
            }
        }

        /// <summary>
        /// Choosing to add chips also clears the barcode and pin answers, then opens the chip list
        /// editor. SelectChipsCommand writes the picked list back through OnSelectChips.
        /// </summary>
        public bool AddChip
        {
            get
            {
                return _addChip;
            }
            set
            {
                if (value != _addChip)
                {
                    SetProperty(ref _addChip, value, "AddChip");
                    if (value)
                    {
                        // clear related
                        Chips = LoadedChips ?? new string[] { };
                        Barcode = null;
                        Pin = false;
                        DoNotPin = false;

                        // open
                        System.Threading.Tasks.Task.Run(async () =>
                        {
                            await App.BackgroundProcessingService.Navigate<AssetChipIdListView>(Chips, SelectChipsCommand, BarcodeChipsCancelCommand);
                        });
                    }
                }

                OnPropertyChanged("ShowBarcodeChipQuestion");
            }
        }

        /// <summary>
        /// ShowCopyAssetNumberToSerialNumberQuestion depends on the asset number in the template
        /// path, so it is re-notified on every change.
        /// </summary>
        public string AssetNumber
        {
            get
            {
                return _assetNumber;
            }
            set
            {
                SetProperty(ref _assetNumber, value, "AssetNumber");
                OnPropertyChanged("ShowCopyAssetNumberToSerialNumberQuestion");
            }
        }

        public ICommand AssetNumberCancelCommand { get; set; }

        public ICommand AssetNumberCompleteCommand { get; set; }

        /// <summary>
        /// A non-null template, such as one set from the template list, moves the wizard straight
        /// to owner selection. Clearing it to null does not navigate.
        /// </summary>
        public IAssetTemplate AssetTemplate
        {
            get
            {
                return _assetTemplate;
            }
            set
            {
                SetProperty(ref _assetTemplate, value, "AssetTemplate");

                if (value != null)
                {
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        await OpenOwnerSelection();
                    });
                }
            }
        }

        /// <summary>
        /// Both the pin and barcode/chip questions depend on whether a barcode is present.
        /// </summary>
        public string Barcode
        {
            get
            {
                return _barcode;
            }
            set
            {
                SetProperty(ref _barcode, value, "Barcode");
                OnPropertyChanged("ShowPinQuestion");
                OnPropertyChanged("ShowBarcodeChipQuestion");
            }
        }

        public ICommand BarcodeChipsCancelCommand { get; set; }

        public IdNameValueObject Branch
        {
            get
            {
                return _branch;
            }
            set
            {
                SetProperty(ref _branch, value, "Branch");
            }
        }

        public IdNameValueObject[] Branches
        {
            get
            {
                return _branches;
            }
            set
            {
                SetProperty(ref _branches, value, "Branches");
            }
        }

        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Notifies ChipString and both dependent questions, because each of them reads this array.
        /// </summary>
        public string[] Chips
        {
            get
            {
                return _chips;
            }
            set
            {
                SetProperty(ref _chips, value, "Chips");
                OnPropertyChanged("ChipString");
                OnPropertyChanged("ShowPinQuestion");
                OnPropertyChanged("ShowBarcodeChipQuestion");
            }
        }

        /// <summary>
        /// Joins the chip ids for display. For example, {"A1","B2"} gives "A1, B2", and null gives
        /// an empty string.
        /// </summary>
        public string ChipString
        {
            get
            {
                if (Chips == null)
                    return string.Empty;

                return string.Join(", ", Chips);
            }
        }

        public ICommand ClearCommand { get; set; }

        /// <summary>
        /// Answering yes resets the barcode/chip answers and then pre-selects whatever Load
        /// supplied. Turning AddBarcode or AddChip on here also opens their editors through those
        /// setters.
        /// </summary>
        public bool CopyAssetNumberToSerialNumber
        {
            get
            {
                return _copyAssetNumberToSerialNumber;
            }
            set
            {
                if (value != _copyAssetNumberToSerialNumber)
                {
                    SetProperty(ref _copyAssetNumberToSerialNumber, value, "CopyAssetNumberToSerialNumber");
                    OnPropertyChanged("ShowBarcodeChipQuestion");
                    OnPropertyChanged("ShowCopyAssetNumberToSerialNumberQuestion");
                    // Only the transition to true clears anything. Setting false just stores and
                    // notifies.
                    if (value)
                    {
                        // clear related
                        AddChip = false;
                        AddBarcode = false;
                        DoNotAddChipBarcode = false;
                        Barcode = null;
                        Chips = null;

                        // prompt to add any of the above for scanned asset
                        if (!string.IsNullOrEmpty(LoadedBarcode))
                        {
                            // Barcode is assigned after AddBarcode because the AddBarcode setter
                            // nulls Barcode when it turns on.
                            AddBarcode = true;
                            Barcode = LoadedBarcode;
                        }

                        // When both a loaded barcode and loaded chips exist, both blocks run in
                        // this order, and the AddChip setter then nulls Barcode again.
                        if (LoadedChips != null && LoadedChips.Any())
                        {
                            AddChip = true;
                            Chips = LoadedChips;
                        }

                        Pin = false;
                        DoNotPin = false;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CreateAssetFromTemplate there is no change guard, so assigning true again
        /// re-clears all answers and reopens owner selection. Assigning false only stores and
        /// notifies, which is how OnOwnerCancel and OnClear return to the path choice.
        /// </summary>
        public bool CreateAssetFromScratch
        {
            get
            {
                return _createAssetFromScratch;
            }
            set
            {
                SetProperty(ref _createAssetFromScratch, value, "CreateAssetFromScratch");
                OnPropertyChanged("ShowAssetTemplateQuestion");

                if (value)
                {
                    // does not have context
                    HasContext = false;

                    // clear all related
                    AssetTemplate = null;
                    Owner = null;
                    Location = null;
                    Description = null;
                    CopyAssetNumberToSerialNumber = false;
                    DoNotCopyAssetNumberToSerialNumber = false;
                    AddChip = false;
                    AddBarcode = false;
                    DoNotAddChipBarcode = false;
                    Barcode = null;
                    Chips = null;
                    Pin = false;
                    DoNotPin = false;

                    // open
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        await OpenOwnerSelection();
                    });
                }
            }
        }

        /// <summary>
        /// Starting from a template clears all later answers and opens the template list. Picking a
        /// template then sets AssetTemplate, whose setter continues to owner selection.
        /// </summary>
        public bool CreateAssetFromTemplate
        {
            get
            {
                return _createAssetFromTemplate;
            }
            set
            {
                // Guarded, so OnOwnerSelected can set it to false without any effect when it is
                // already false.
                if (_createAssetFromTemplate != value)
                {
                    SetProperty(ref _createAssetFromTemplate, value, "CreateAssetFromTemplate");
                    OnPropertyChanged("ShowAssetTemplateQuestion");

                    if (value)
                    {
                        // does not have context
                        HasContext = false;

                        // clear  all related
                        AssetTemplate = null;
                        Owner = null;
                        Location = null;
                        Description = null;
                        CopyAssetNumberToSerialNumber = false;
                        DoNotCopyAssetNumberToSerialNumber = false;
                        AddChip = false;
                        AddBarcode = false;
                        DoNotAddChipBarcode = false;
                        Barcode = null;
                        Chips = null;
                        Pin = false;
                        DoNotPin = false;

                        // open
                        System.Threading.Tasks.Task.Run(async () =>
                        {
                            await App.BackgroundProcessingService.Navigate<AssetTemplateListView>(this);
                        });
                    }
                }
            }
        }

        public ICommand CreateCommand { get; set; }

        /// <summary>
        /// In the scratch path the serial-number question waits on a non-empty description, so it
        /// is re-notified here.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                SetProperty(ref _description, value, "Description");
                OnPropertyChanged("ShowCopyAssetNumberToSerialNumberQuestion");
            }
        }

        public ICommand DescriptionCancelCommand { get; private set; }

        /// <summary>
        /// Choosing neither barcode nor chips clears both and any pin answer. Because
        /// DoNotAddChipBarcode alone satisfies the first part of ShowPinQuestion, the pin question
        /// appears next.
        /// </summary>
        public bool DoNotAddChipBarcode
        {
            get
            {
                return _doNotAddChipBarcode;
            }
            set
            {
                if (value != _doNotAddChipBarcode)
                {
                    SetProperty(ref _doNotAddChipBarcode, value, "DoNotAddChipBarcode");
                    OnPropertyChanged("ShowPinQuestion");
                    OnPropertyChanged("ShowBarcodeChipQuestion");

                    if (value)
                    {
                        // clear related
                        Barcode = null;
                        Chips = null;
                        Pin = false;
                        DoNotPin = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors CopyAssetNumberToSerialNumber, including the pre-selection of loaded barcode and
        /// chips. OnCreate reads only the copy flag, so this answer just lets the wizard move on.
        /// </summary>
        public bool DoNotCopyAssetNumberToSerialNumber
        {
            get
            {
                return _doNotCopyAssetNumberToSerialNumber;
            }
            set
            {
                if (value != _doNotCopyAssetNumberToSerialNumber)
                {
                    SetProperty(ref _doNotCopyAssetNumberToSerialNumber, value, "DoNotCopyAssetNumberToSerialNumber");
                    OnPropertyChanged("ShowBarcodeChipQuestion");
                    OnPropertyChanged("ShowCopyAssetNumberToSerialNumberQuestion");
                    if (value)
                    {
                        // clear related
                        AddChip = false;
                        AddBarcode = false;
                        DoNotAddChipBarcode = false;
                        Barcode = null;
                        Chips = null;

                        // prompt to add any of the above for scanned asset
                        if (!string.IsNullOrEmpty(LoadedBarcode))
                        {
                            AddBarcode = true;
                            Barcode = LoadedBarcode;
                        }

                        if (LoadedChips != null && LoadedChips.Any())
                        {
                            AddChip = true;
                            Chips = LoadedChips;
                        }

                        Pin = false;
                        DoNotPin = false;
                    }
                }
            }
        }

        /// <summary>
        /// Either pin answer completes the wizard, so IsReady is notified along with the pin
        /// question.
        /// </summary>
        public bool DoNotPin
        {
            get
            {
                return _doNotPin;
            }
            set
            {
                SetProperty(ref _doNotPin, value, "DoNotPin");
                OnPropertyChanged("ShowPinQuestion");
                OnPropertyChanged("IsReady");
            }
        }

        public ICommand GoBackCommand { get; set; }

        public bool HasContext
        {
            get
            {
                return _hasContext;
            }
            set
            {
                SetProperty(ref _hasContext, value, "HasContext");
            }
        }

        /// <summary>
        /// True once the pin question has been answered either way.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return Pin || DoNotPin;
            }
        }

        /// <summary>
        /// Returns true in every state. No field is checked here.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return true;
            }
        }

        public ICommand LoadBranchesCommand { get; set; }

        /// <summary>
        /// Set only by Load from the incoming message. OnClear keeps it, so a later pass through
        /// the wizard can still pre-select it.
        /// </summary>
        public string LoadedBarcode { get; private set; }

        /// <summary>
        /// Chip ids from the incoming message. Like LoadedBarcode, they survive OnClear.
        /// </summary>
        public string[] LoadedChips { get; private set; }

        public IAsyncCommand LoadLocationsCommand { get; set; }

        public IAsyncCommand LoadOwnersCommand { get; set; }

        public IdNameValueObject Location
        {
            get
            {
                return _location;
            }
            set
            {
                SetProperty(ref _location, value, "Location");
            }
        }

        public ICommand LocationCancelCommand { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<IdNameValueObject> Locations
        {
            get
            {
                return _locations;
            }
            set
            {
                SetProperty(ref _locations, value, "Locations");
            }
        }

        public ICommand LocationSelected { get; set; }

        public MyJob MyJob
        {
            get
            {
                return _myJob;
            }
            set
            {
                SetProperty(ref _myJob, value, "MyJob");
            }
        }

        public MyJobTask MyJobTask
        {
            get
            {
                return _myJobTask;
            }
            set
            {
                SetProperty(ref _myJobTask, value, "MyJobTask");
            }
        }

        public IdNameValueObject Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                SetProperty(ref _owner, value, "Owner");
            }
        }

        public ICommand OwnerCancelCommand { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<IdNameValueObject> Owners
        {
            get
            {
                return _owners;
            }
            set
            {
                SetProperty(ref _owners, value, "Owners");
            }
        }

        public ICommand OwnerSelected { get; set; }

        /// <summary>
        /// Setting true makes OnCreate add the new asset's id to the session's pinned assets and
        /// end on the pinned asset list.
        /// </summary>
        public bool Pin
        {
            get
            {
                return _pin;
            }
            set
            {
                SetProperty(ref _pin, value, "Pin");
                OnPropertyChanged("ShowPinQuestion");
                OnPropertyChanged("IsReady");
            }
        }

        public ICommand SearchAssetTemplateCommand { get; set; }

        public ICommand SelectChipsCommand { get; set; }

        /// <summary>
        /// Shown until one of the two creation paths is chosen.
        /// </summary>
        public bool ShowAssetTemplateQuestion
        {
            get
            {
                return !CreateAssetFromScratch && !CreateAssetFromTemplate;
            }
        }

        /// <summary>
        /// Appears only after the serial-number question is answered and while no barcode/chip
        /// choice is made. For example, Copy=true, AddBarcode=false, AddChip=false and
        /// DoNotAddChipBarcode=false gives true.
        /// </summary>
        public bool ShowBarcodeChipQuestion
        {
            get
            {
                return (CopyAssetNumberToSerialNumber || DoNotCopyAssetNumberToSerialNumber)
                    && !AddBarcode
                    && !AddChip
                    && !DoNotAddChipBarcode;
            }
        }

        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, this reads as (template path with an asset
        /// number) or (scratch path with a description), and no answer is given yet. For example,
        /// scratch with Description "Pump" and both copy flags false gives true.
        /// </summary>
        public bool ShowCopyAssetNumberToSerialNumberQuestion
        {
            get
            {
                return (CreateAssetFromTemplate && !string.IsNullOrEmpty(AssetNumber) || CreateAssetFromScratch && !string.IsNullOrEmpty(Description))
                    && !CopyAssetNumberToSerialNumber
                    && !DoNotCopyAssetNumberToSerialNumber;
            }
        }

        /// <summary>
        /// Appears once there are chips, a barcode or an explicit "neither" answer, and disappears
        /// as soon as Pin or DoNotPin is set.
        /// </summary>
        public bool ShowPinQuestion
        {
            get
            {
                return (Chips != null && Chips.Any() || !string.IsNullOrEmpty(Barcode) || DoNotAddChipBarcode)
                    && !Pin
                    && !DoNotPin;
            }
        }

        /// <summary>
        /// Takes an optional CreateAssetViewMessage as the first argument, which carries the job,
        /// task, scanned barcode or chip ids and a preset asset number. Other argument types are
        /// ignored, and branch and owner loading still run.
        /// </summary>
        public async System.Threading.Tasks.Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                var message = values[0] as CreateAssetViewMessage;
                if (message != null)
                {
                    MyJob = message.Job;
                    MyJobTask = message.Task;

                    // Only a non-empty barcode and non-null chip ids overwrite the loaded values,
                    // so earlier values stay when the message lacks them.
                    if (!string.IsNullOrEmpty(message.Barcode))
                    {
                        LoadedBarcode = message.Barcode;
                    }

                    if (message.ChipIds != null)
                    {
                        LoadedChips = message.ChipIds;
                    }

                    // Assigned even when the message value is null, which replaces any existing
                    // asset number.
                    AssetNumber = message.AssetNumber;
                }
            }

            await OnLoadBranches();
            // The context flag is set only when the user can see more than one branch.
            HasContext = Branches != null && Branches.Count() > 1;
            // Selects the branch whose id equals the user's tenant id. FirstOrDefault yields null
            // when no branch matches.
            Branch = Branches.Where(x => x.Id == _currentUser.TenantId).FirstOrDefault();

            // Owners are searched within Branch.Id, so this must follow the branch selection.
            await OnLoadOwners();
        }

        /// <summary>
        /// Going back from the asset ID editor reruns OnOwnerSelected, which reloads locations and
        /// reopens the Location editor.
        /// </summary>
        private async System.Threading.Tasks.Task OnAssetNumberCancel()
        {
            await App.BackgroundProcessingService.GoBack();
            await OnOwnerSelected(); // should go back to owner selection
        }

        /// <summary>
        /// Rejects a duplicate asset number within the selected branch before the wizard moves on.
        /// A duplicate shows an error and reopens the asset ID editor through OnLocationSelected.
        /// Otherwise the editor closes, and only the scratch path continues to the optional
        /// description.
        /// </summary>
        private async System.Threading.Tasks.Task OnAssetNumberComplete()
        {
            // Starts as an empty array, so the second delegate's Length check has a non-null value
            // even when the search never assigns it.
            IAssetProjection[] assets = new IAssetProjection[] { };

            await App.BackgroundProcessingService.Run(async () =>
            {
                var criteria = SearchCriteria<AssetProjection>.CreateNew();
                // Exact match on the number field. The search result decides both the error here
                // and the navigation in the second delegate.
                criteria.AddItem("number", SearchCriteriaOperation.Equal, AssetNumber);
                assets = await _assetDomainService.Project(Branch.Id, criteria, false, false, true);
                if (assets.Length > 0)
                {
                    await App.AlertService.ShowError("Asset " + AssetNumber + " already exists.");
                }
            }, async () =>
            {
                if (assets.Length > 0)
                {
                    await OnLocationSelected(); // should go back to location selection
                }
                else
                {
                    // In the template path nothing else is opened, and the serial-number question
                    // becomes visible on this view because AssetNumber is set.
                    await App.BackgroundProcessingService.GoBack();

                    // description is an optional entry if creating asset from scratch
                    if (CreateAssetFromScratch)
                    {
                        await App.BackgroundProcessingService.Navigate<FieldDetails>(this, "Description", "Description", true, false, null, new Field(), false, false, null, DescriptionCancelCommand, DescriptionCancelCommand);
                    }
                }
            });
        }

        /// <summary>
        /// Resets all three barcode/chip answers so ShowBarcodeChipQuestion turns true again, then
        /// closes the editor.
        /// </summary>
        private async System.Threading.Tasks.Task OnBarcodeChipsCancel()
        {
            AddBarcode = false;
            AddChip = false;
            DoNotAddChipBarcode = false;
            await App.BackgroundProcessingService.GoBack();
        }

        private async System.Threading.Tasks.Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Returns the wizard to the path choice. Setting the two path flags to false does not
        /// navigate, and the null template does not reopen owner selection. The loaded barcode and
        /// chips and the branch are kept.
        /// </summary>
        private void OnClear()
        {
            CreateAssetFromScratch = false;
            CreateAssetFromTemplate = false;
            AssetTemplate = null;
            Owner = null;
            Location = null;
            // not LoadedBarcode
            // not LoadedChips
            AssetNumber = null;
            Description = null;
            CopyAssetNumberToSerialNumber = false;
            DoNotCopyAssetNumberToSerialNumber = false;
            AddChip = false;
            AddBarcode = false;
            DoNotAddChipBarcode = false;
            Barcode = null;
            Chips = null;
            Pin = false;
            DoNotPin = false;
        }

        /// <summary>
        /// Builds the asset, saves it, merges template schedules, optionally pins it and attaches
        /// it to the job task, all inside the first delegate passed to Run. The second delegate
        /// then chooses the next screen and clears the form.
        /// </summary>
        private async System.Threading.Tasks.Task OnCreate()
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                if (AssetTemplate == null)
                {
                    try
                    {
                        // when no asset template, a default is created
                        asset = Asset.CreateNew(Branch.Id);
                        var defaultTag = await _tagDomainService.GetById(App.MobileAppOptions.DefaultNewAssetTagId);
                        asset.AddTag(Branch.Id, defaultTag).SetDescription(Description);
                    }
                    catch (System.Exception)
                    {
                        await App.AlertService.ShowError("Default New Asset Tag not found.");
                    }
                }
                else
                {
                    // when there is an asset template involved, the service provides a proxy copy
                    IAsset potentiallyNewAsset = await _assetDomainService.CreateFromTemplate(Branch.Id, (AssetTemplate as DomainEntity).Id);
                    asset = (Asset)potentiallyNewAsset;
                }

                // Owner, location, number, barcode and chips are applied in both paths. Chips may
                // be null when none were chosen.
                asset.SetOwnerId(Owner.Id).SetLocationId(Location.Id).SetNumber(AssetNumber).SetBarcode(Barcode).SetChipId(Chips);

                if (CopyAssetNumberToSerialNumber)
                {
                    asset.SetSerialNumber(AssetNumber);
                }

                // The asset returned by CreateNew replaces the local one, so the later steps use
                // its Id and AssetTemplateId.
                IAsset newAsset = await _assetDomainService.CreateNew(asset.TenantId, asset);
                asset = (Asset)newAsset;

                // Only assets with a template id get merged schedules. Those assets are saved a
                // second time with duplicate validation turned on.
                if (!string.IsNullOrEmpty(asset.AssetTemplateId))
                {
                    AssetSchedule[] mergedSchedules = await _assetDomainService.MergeSchedules(Branch.Id, asset.AssetTemplateId, asset.OwnerId, asset.Id);
                    asset.SetSchedules(mergedSchedules);

                    IAsset updatedAsset = await _assetDomainService.Update(asset.TenantId, asset.Id, asset, validateDuplicates: true);
                    asset = (Asset)updatedAsset;
                }

                // The id is added to the session's pinned list only after the asset has been
                // saved.
                if (Pin)
                {
                    _currentSessionService.PinnedAssets.Add(asset.Id);
                }

                // auto add to job task
                if (MyJobTask != null)
                {
                    // The way the asset is attached follows how the wizard was opened: a loaded
                    // barcode wins, then loaded chips, then a plain add. For example, a message
                    // with both a barcode and chips uses AddAssetsByBarcode.
                    if (!string.IsNullOrEmpty(LoadedBarcode))
                    {
                        MyJobTask.AddAssetsByBarcode(new[] { asset });
                    }
                    else if (LoadedChips != null && LoadedChips.Length > 0)
                    {
                        MyJobTask.AddAssetsByChipId(new[] { asset });
                    }
                    else
                    {
                        MyJobTask.AddAssets(new[] { asset });
                    }

                    // The job is saved only when SetTaskAssetStatus reports a change. The task is
                    // saved in every case.
                    if (MyJobTask.SetTaskAssetStatus(_currentUser, MyJob, MyJobTaskAssetStatus.Created, asset.Id))
                    {
                        var updateJob = await _jobDomainService.Update(MyJob.TenantId, MyJob.Id, MyJob);
                    }

                    await _jobDomainService.UpdateTask(MyJobTask.TenantId, MyJobTask.JobId, MyJobTask.Id, MyJobTask, true);
                }
            }, async () =>
            {
                // go back to trigger refresh of asset list, and navigate to its new details
                if (MyJobTask != null)
                {
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
                    await App.BackgroundProcessingService.GoBack<AssetRegistryView>();
                }
                else if (Pin)
                {
                    await App.BackgroundProcessingService.Navigate<AssetListView>(new AssetSearchCriteria { IsSearchByPinned = true });
                }
                else
                {
                    await App.BackgroundProcessingService.Navigate<AssetDetailsView>(asset);
                }

                // Resets the answers for the next asset, after the navigation call.
                OnClear();
            });
        }

        /// <summary>
        /// Clears the optional description, closes its editor and reopens the asset ID editor,
        /// since OnLocationSelected navigates there while Location is set.
        /// </summary>
        private async System.Threading.Tasks.Task OnDescriptionCancel()
        {
            Description = null;
            await App.BackgroundProcessingService.GoBack();
            await OnLocationSelected(); // should go back to location selection
        }

        /// <summary>
        /// Steps back one question by checking, in order, which question is currently waiting. With
        /// no path chosen the view itself is left. Otherwise the previous field editor is reopened,
        /// or the answers that revealed the current question are cleared so the earlier question
        /// shows again.
        /// </summary>
        private async System.Threading.Tasks.Task OnGoBack()
        {
            if (!CreateAssetFromScratch && !CreateAssetFromTemplate)
            {
                await App.BackgroundProcessingService.GoBack();
            }
            else if (ShowCopyAssetNumberToSerialNumberQuestion)
            {
                // From scratch the description was the last editor, and OnAssetNumberComplete
                // reruns the duplicate check before reopening it. From a template the asset ID
                // editor is reopened.
                if (CreateAssetFromScratch)
                {
                    await OnAssetNumberComplete(); // should go back to asset number selection
                }
                else
                {
                    await OnLocationSelected(); // should go back to location selection
                }
            }
            else if (ShowBarcodeChipQuestion)
            {
                // clear related
                AddChip = false;
                AddBarcode = false;
                Barcode = null;
                Chips = null;
                DoNotAddChipBarcode = false;

                // clear others
                CopyAssetNumberToSerialNumber = false;
                DoNotCopyAssetNumberToSerialNumber = false;
            }
            else if (ShowPinQuestion)
            {
                // clear others
                Pin = false;
                DoNotPin = false;

                // clear related
                AddChip = false;
                AddBarcode = false;
                Barcode = null;
                Chips = null;
                DoNotAddChipBarcode = false;
            }
            else if (IsReady)
            {
                // clear related
                Pin = false;
                DoNotPin = false;
            }
        }

        /// <summary>
        /// Fetches customers and branches for the user's tenant only while Branches is null or
        /// empty. Each entry is named after the tenant's corporate contact.
        /// </summary>
        private async System.Threading.Tasks.Task OnLoadBranches()
        {
            if (Branches == null || !Branches.Any())
            {
                ITenant[] branches = await _tenantDomainService.GetCustomersAndBranches(_currentUser.TenantId);
                Branches = branches.Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)).ToArray();
            }
        }

        private async System.Threading.Tasks.Task OnLoadLocations()
        {
            // Locations depend on the owner. Without an owner id nothing is fetched, and an empty
            // result clears the previous list.
            if (!string.IsNullOrEmpty(Owner?.Id))
            {
                var locations = await _locationDomainService.Search(Owner.Id, SearchCriteria<Location>.CreateNew(), false);
                if (locations != null && locations.Any())
                {
                    // The flat search result is turned into nodes for the tree-view location
                    // field.
                    var treeNodes = LocationNode.BuildTreeNodes(new System.Collections.ObjectModel.ObservableCollection<ILocation>(locations));
                    Locations = treeNodes;
                }
                else
                {
                    Locations = new System.Collections.ObjectModel.ObservableCollection<IdNameValueObject>();
                }
            }
        }

        /// <summary>
        /// Lists the customers of the selected branch as owner choices, named by their corporate
        /// contact. A null or empty result keeps the previous Owners collection.
        /// </summary>
        private async System.Threading.Tasks.Task OnLoadOwners()
        {
            ITenantProjection[] items = await _tenantDomainService.ProjectCustomers(Branch.Id, SearchCriteria<TenantProjection>.CreateNew(), true, false);
            if (items != null && items.Any())
            {
                Owners = new System.Collections.ObjectModel.ObservableCollection<IdNameValueObject>(items.Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)));
            }
        }

        /// <summary>
        /// Clears the location but keeps the owner, so the owner editor reopens with the earlier
        /// choice.
        /// </summary>
        private async System.Threading.Tasks.Task OnLocationCancel()
        {
            Location = null;
            await App.BackgroundProcessingService.GoBack();
            await OpenOwnerSelection(); // open owner selection
        }

        /// <summary>
        /// Called as the Location editor's complete command, and reused to reopen the asset ID
        /// editor. With a location, it is cached when the session remembers the last owner and
        /// location, and the asset ID editor opens. Without one, owner selection opens again.
        /// </summary>
        private async System.Threading.Tasks.Task OnLocationSelected()
        {
            if (Location != null)
            {
                if (_currentSessionService.RememberLastOwnerAndLocation)
                {
                    _currentSessionService.SetLocationCache(Location);
                }

                await App.BackgroundProcessingService.Navigate<FieldDetails>(this, "AssetNumber", "Asset ID", true, false, null, new Field(), false, false, AssetNumberCompleteCommand, AssetNumberCancelCommand, AssetNumberCancelCommand);
            }
            else
            {
                await OpenOwnerSelection(); // open owner selection
            }
        }

        /// <summary>
        /// From scratch, unsetting the flag shows the path choice again, and the setter clears
        /// nothing when set to false. From a template the template list is reopened.
        /// </summary>
        private async System.Threading.Tasks.Task OnOwnerCancel()
        {
            Owner = null;
            await App.BackgroundProcessingService.GoBack();

            // if nothing else formed, return to the create asset view
            if (CreateAssetFromScratch)
            {
                CreateAssetFromScratch = false;
            }
            else
            {
                await App.BackgroundProcessingService.Navigate<AssetTemplateListView>(this); // open asset template selection
            }
        }

        /// <summary>
        /// Called as the owner editor's complete command. With an owner it caches the choice if
        /// enabled and loads that owner's locations. It then opens the Location editor, pre-filled
        /// from the cache only when no location is set yet. With no owner the template path is
        /// abandoned.
        /// </summary>
        private async System.Threading.Tasks.Task OnOwnerSelected()
        {
            if (Owner != null)
            {
                if (_currentSessionService.RememberLastOwnerAndLocation)
                {
                    _currentSessionService.SetOwnerCache(Owner);
                }

                await App.BackgroundProcessingService.Run(async () =>
                {
                    await OnLoadLocations();
                }, async () =>
                {
                    if (Location == null && _currentSessionService.RememberLastOwnerAndLocation)
                    {
                        Location = _currentSessionService.GetCachedLocation();
                    }

                    // The Field is given the Locations collection that exists at this moment,
                    // along with LoadLocationsCommand and the commands for the next and previous
                    // steps.
                    await App.BackgroundProcessingService.Navigate<FieldDetails>(this, "Location", "Location", true, false, LoadLocationsCommand, new Field { DependentRecords = Locations, ShowAsTreeView = true, TreeViewItemIcon = "Location.png" }, false, false, LocationSelected, LocationCancelCommand, LocationCancelCommand);
                });
            }
            else
            {
                // The null template does not navigate, and the guarded template flag changes only
                // if it was true.
                AssetTemplate = null;
                CreateAssetFromTemplate = false;
            }
        }

        private async System.Threading.Tasks.Task OnSearchAssetTemplateCommand()
        {
            await App.BackgroundProcessingService.Navigate<AssetTemplateListView>(this); // open asset template selection
        }

        /// <summary>
        /// Receives the list chosen in the chip editor. Going through Chips notifies the dependent
        /// questions.
        /// </summary>
        private void OnSelectChips(string[] chips)
        {
            Chips = chips;
        }

        /// <summary>
        /// Pre-fills the owner from the session cache only when none is chosen and the session
        /// remembers the last owner and location. It then opens the owner editor over the current
        /// Owners collection.
        /// </summary>
        private async System.Threading.Tasks.Task OpenOwnerSelection()
        {
            if (Owner == null && _currentSessionService.RememberLastOwnerAndLocation)
            {
                Owner = _currentSessionService.GetCachedOwner();
            }

            await App.BackgroundProcessingService.Navigate<FieldDetails>(this, "Owner", "Owner", true, false, LoadOwnersCommand, new Field { DependentRecords = Owners }, false, false, OwnerSelected, OwnerCancelCommand, OwnerCancelCommand);
        }
    }
}

/*
 * Runs a step-by-step reorder wizard for one or more assets. The page only passes on its back
 * command and the home and menu actions, while CreateReoderViewModel holds the answers and moves
 * the user through FieldDetails entry pages in order: reorder number, quantity, contact, note,
 * then whether to add attributes. Each step's completion or cancel command opens the next or
 * previous page, and the computed Show… properties, raised again by the setters, decide which
 * question is open. Load must run first to take the asset ids, job context and flags from a
 * CreateReorderViewMessage and to fetch contacts. OnCreate then saves the reorder, updates any job
 * task and returns to a screen chosen by those flags.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Converters;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class CreateReorderView : ExtendedContentPage
    {
        public CreateReorderView(CreateReoderViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;

            // The page's back command becomes the view model's, so going back runs OnGoBack, whose
            // result depends on how far the wizard has got.
            GoBackCommand = viewModel.GoBackCommand;

            this.Appearing += CreateAssetView_Appearing;
        }

        /// <summary>
        /// Forces the action bar to lay out again every time the page appears.
        /// </summary>
        private void CreateAssetView_Appearing(object sender, EventArgs e)
        {
            this.actionBar.ForceLayout();
        }

        /// <summary>
        /// Pops the Shell's navigation stack to its root page without animation. When the main page
        /// is not a Shell, nothing happens.
        /// </summary>
        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        /// <summary>
        /// Opens the Shell flyout menu. When the main page is not a Shell, this does nothing.
        /// </summary>
        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }

    /// <summary>
    /// The answers are filled in on FieldDetails pages, which receive this object and a property
    /// name. Each pair of flags, such as AddNote and DoNotAddNote, records the yes/no answer to one
    /// question. While neither flag of a pair is set, that question is still open.
    /// </summary>
    public class CreateReoderViewModel : DomainObject, IViewModel
    {
        private readonly ICurrentUser _currentUser;
        private readonly IJobDomainService _jobDomainService;
        private readonly IReorderContactDomainService _reorderContactDomainService;
        private readonly IReorderDomainService _reorderDomainService;

        private bool _addNote;

        /// <summary>
        /// Every id is sent to the reorder service, and the first one is also stored on the Reorder
        /// itself.
        /// </summary>
        private string[] _assetIds;

        private bool _doNotAddNote;

        private bool _doNotUseReorderNumber;

        private MyJob _myJob;

        private MyJobTask _myJobTask;

        private string _notes;

        /// <summary>
        /// A null value means the quantity has not been entered yet. ShowReorderContactQuestion and
        /// OnQuantityComplete both treat any value as the quantity step being done.
        /// </summary>
        private int? _quantity;

        private IdNameValueObject _reorderContact;

        private ObservableCollection<IdNameValueObject> _reorderContacts = new ObservableCollection<IdNameValueObject>();

        private string _reorderNumber;

        private bool _useReorderNumber;

        private bool addAttributes;

        private bool doNotAddAttributes;

        /// <summary>
        /// The job service proxy is always requested with true. The reorder and contact proxies
        /// follow the session's GetUseConnectedServices setting.
        /// </summary>
        public CreateReoderViewModel(ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _currentUser = currentUser;
            _jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(true, null);
            _reorderDomainService = domainServiceProxy.GetServiceProxy<IReorderDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _reorderContactDomainService = domainServiceProxy.GetServiceProxy<IReorderContactDomainService>(currentSessionService.GetUseConnectedServices(), null);
            CancelCommand = new RelayCommandAsync(OnCancel);
            ClearCommand = new RelayCommand(OnClear);
            CreateCommand = new RelayCommandAsync(OnCreate);
            GoBackCommand = new RelayCommandAsync(OnGoBack);
            LoadReorderContactCommand = new AsyncCommand(OnLoadReorderContacts);
            QuantityComnpleteCommand = new RelayCommandAsync(OnQuantityComplete);
            QuantityCancelCommand = new RelayCommandAsync(OnQuantityCancel);
            ReorderNumberCompleteCommand = new RelayCommandAsync(OnReorderNumberComplete);
            ReorderNumberCancelCommand = new RelayCommandAsync(OnReorderNumberCancel);
            ReorderContactCancelCommand = new RelayCommandAsync(OnReorderContactCancel);
            NotesCancelCommand = new RelayCommandAsync(OnNotesCancel);
        }

        public bool AddAttributes
        {
            get => addAttributes;
            set
            {
                // IsReady is raised as well, because either attribute answer makes the form ready
                // to create.
                SetProperty(ref addAttributes, value, nameof(AddAttributes));
                OnPropertyChanged(nameof(IsReady));
            }
        }

        public bool AddNote
        {
            get => _addNote;
            set
            {
                // The guard stops a repeated true from opening the note page a second time.
                if (_addNote == value)
                    return;

                SetProperty(ref _addNote, value, nameof(AddNote));
                // This call is not awaited, so the setter returns while the Note page opens on a
                // pool thread. The slot where the reorder-number step passes its completion
                // command gets null here, and NotesCancelCommand fills both trailing command
                // slots.
                if (value)
                    Task.Run(
                        async () =>
                            await App.BackgroundProcessingService.Navigate<FieldDetails>
                            (
                                this,
                                nameof(Notes),
                                "Note",
                                true,
                                false,
                                null,
                                new Field(),
                                false,
                                false,
                                null,
                                NotesCancelCommand,
                                NotesCancelCommand
                            )
                    );
                // Both follow-on questions depend on the note answer, so both are evaluated again.
                OnPropertyChanged(nameof(ShowReorderNotesQuestion));
                OnPropertyChanged(nameof(ShowAddAttributesQuestion));
            }
        }

        public string[] AssetIds
        {
            get => _assetIds;
            set => SetProperty(ref _assetIds, value, nameof(AssetIds));
        }

        public ICommand CancelCommand { get; set; }

        public ICommand ClearCommand { get; set; }

        public ICommand CreateCommand { get; set; }

        public bool DoNotAddAttributes
        {
            get => doNotAddAttributes;
            set
            {
                SetProperty(ref doNotAddAttributes, value, nameof(DoNotAddAttributes));
                OnPropertyChanged(nameof(IsReady));
            }
        }

        public bool DoNotAddNote
        {
            get => _doNotAddNote;
            set
            {
                if (_doNotAddNote == value)
                    return;

                SetProperty(ref _doNotAddNote, value, nameof(DoNotAddNote));
                // Choosing no note discards any text already entered. This leaves
                // ShowAddAttributesQuestion to be driven by DoNotAddNote alone.
                if (value)
                    Notes = null;
                OnPropertyChanged(nameof(ShowReorderNotesQuestion));
                OnPropertyChanged(nameof(ShowAddAttributesQuestion));
            }
        }

        public bool DoNotUseReorderNumber
        {
            get => _doNotUseReorderNumber;
            set
            {
                if (_doNotUseReorderNumber == value)
                    return;

                SetProperty(ref _doNotUseReorderNumber, value, nameof(DoNotUseReorderNumber));
                if (value)
                {
                    // The generated number is "Reorder_" followed by the local date as a
                    // four-digit year, month and day joined by underscores. Because the number is
                    // not empty, OnReorderNumberComplete can move straight on to the quantity
                    // step.
                    ReorderNumber = $"Reorder_{DateTime.Now.ToString("yyyy_MM_dd")}";
                    // This call is not awaited, so the setter returns before the quantity page
                    // opens.
                    Task.Run(async () => await OnReorderNumberComplete());
                }
            }
        }

        public ICommand GoBackCommand { get; set; }

        public bool IsBatchAction { get; private set; }

        public bool IsFailingForm { get; private set; }

        public bool IsMassAction { get; private set; }

        /// <summary>
        /// Either attribute answer, yes or no, makes the form ready.
        /// </summary>
        public bool IsReady => AddAttributes || DoNotAddAttributes;

        /// <summary>
        /// This is a constant, so validation never blocks the form.
        /// </summary>
        public bool IsValid => true;

        public ICommand LoadReorderContactCommand { get; set; }

        public MyJob MyJob
        {
            get => _myJob;
            set => SetProperty(ref _myJob, value, nameof(MyJob));
        }

        public MyJobTask MyJobTask
        {
            get => _myJobTask;
            set => SetProperty(ref _myJobTask, value, nameof(MyJobTask));
        }

        public string Notes
        {
            get => _notes;
            set
            {
                SetProperty(ref _notes, value, nameof(Notes));
                OnPropertyChanged(nameof(ShowReorderNotesQuestion));
                OnPropertyChanged(nameof(ShowAddAttributesQuestion));
            }
        }

        public ICommand NotesCancelCommand { get; set; }

        public int? Quantity
        {
            get => _quantity;
            set
            {
                SetProperty(ref _quantity, value, nameof(Quantity));
                OnPropertyChanged(nameof(ShowReorderContactQuestion));
            }
        }

        public ICommand QuantityCancelCommand { get; set; }

        public ICommand QuantityComnpleteCommand { get; set; }

        public IdNameValueObject ReorderContact
        {
            get => _reorderContact;
            set
            {
                SetProperty(ref _reorderContact, value, nameof(ReorderContact));
                OnPropertyChanged(nameof(ShowReorderNotesQuestion));
                OnPropertyChanged(nameof(ShowReorderContactQuestion));
            }
        }

        public ICommand ReorderContactCancelCommand { get; set; }

        public ObservableCollection<IdNameValueObject> ReorderContacts
        {
            get => _reorderContacts;
            set => SetProperty(ref _reorderContacts, value, nameof(ReorderContacts));
        }

        public string ReorderNumber
        {
            get => _reorderNumber;
            set => SetProperty(ref _reorderNumber, value, nameof(ReorderNumber));
        }

        public ICommand ReorderNumberCancelCommand { get; set; }

        public ICommand ReorderNumberCompleteCommand { get; set; }

        /// <summary>
        /// This is true after a non-empty note or an explicit no-note answer. For example, with
        /// AddNote true and Notes "", it stays false until some text is entered.
        /// </summary>
        public bool ShowAddAttributesQuestion => (AddNote && !string.IsNullOrEmpty(Notes)) || DoNotAddNote;

        /// <summary>
        /// The contact question shows once a quantity has been entered and stays until a contact is
        /// picked.
        /// </summary>
        public bool ShowReorderContactQuestion => ReorderContact == null && Quantity.HasValue;

        /// <summary>
        /// The note question needs a selected contact and no note answer yet. OnGoBack and OnClear
        /// reset the note flags, which opens this question again.
        /// </summary>
        public bool ShowReorderNotesQuestion => (AddNote == false && DoNotAddNote == false) && (ReorderContact != null);

        public bool UseReorderNumber
        {
            get => _useReorderNumber;
            set
            {
                if (_useReorderNumber == value)
                    return;

                SetProperty(ref _useReorderNumber, value, nameof(UseReorderNumber));
                // This works like AddNote, but ReorderNumberCompleteCommand fills the completion
                // slot, so finishing the entry leads on to the quantity step.
                if (value)
                    Task.Run(
                        async () =>
                            await App.BackgroundProcessingService.Navigate<FieldDetails>
                            (
                                this,
                                nameof(ReorderNumber),
                                "Order Number",
                                true,
                                false,
                                null,
                                new Field(),
                                false,
                                false,
                                ReorderNumberCompleteCommand,
                                ReorderNumberCancelCommand,
                                ReorderNumberCancelCommand
                            )
                    );
            }
        }

        /// <summary>
        /// Only the first value is read, and only when it is a CreateReorderViewMessage. Anything
        /// else leaves the view model unloaded.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null)
            {
                var reorderViewMessage = values[0] as CreateReorderViewMessage;
                if (reorderViewMessage != null)
                {
                    AssetIds = reorderViewMessage.AssetIds;
                    IsBatchAction = reorderViewMessage.IsBatchAction;
                    IsFailingForm = reorderViewMessage.IsFailingForm;
                    IsMassAction = reorderViewMessage.IsMassAction;
                    MyJob = reorderViewMessage.MyJob;
                    MyJobTask = reorderViewMessage.MyJobTask;

                    // Contacts are loaded before the contact step. When there are none, the user
                    // is warned and sent back, because OnCreate needs ReorderContact.Id.
                    await OnLoadReorderContacts();
                    if(ReorderContacts.Count == 0)
                    {
                        await App.AlertService.ShowMessage("Warning", "You do not have any Contact added.");
                        // The GoBack call is queued onto the main thread.
                        Device.BeginInvokeOnMainThread(async () => await App.BackgroundProcessingService.GoBack());
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the list screen that matches how the wizard was opened, and marks that screen
        /// to refresh when it appears. A mass action is checked before a failing form, so it wins
        /// when both flags are set.
        /// </summary>
        private async Task OnCancel()
        {
            if (IsMassAction)
            {
                App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetListView>();
                await App.BackgroundProcessingService.GoBack<AssetListView>();
            }
            else if (IsFailingForm)
            {
                App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetFormListView>();
                await App.BackgroundProcessingService.GoBack<AssetFormListView>();
            }
            else
            {
                await App.BackgroundProcessingService.GoBack();
            }
        }

        /// <summary>
        /// Resets every answer. Setting the flags to false opens no pages, because the setters only
        /// navigate on true.
        /// </summary>
        private void OnClear()
        {
            Notes = null;
            AddNote = false;
            DoNotAddNote = false;
            ReorderContact = null;
            Quantity = null;
            AddAttributes = false;
            DoNotAddAttributes = false;
            ReorderNumber = null;
            UseReorderNumber = false;
            DoNotUseReorderNumber = false;
        }

        /// <summary>
        /// The first delegate passed to Run saves the reorder, and the second chooses the screen to
        /// return to.
        /// </summary>
        private async Task OnCreate()
        {
            await App.BackgroundProcessingService.Run
            (
                async () =>
                {
                    // This needs at least one asset id, a selected contact and a quantity, because
                    // it calls First(), ReorderContact.Id and Quantity.Value. The new reorder is
                    // marked Sent and Unread.
                    var reorder = Model.Reorders.Reorder.CreateNew(_currentUser.TenantId, AssetIds.First(), ReorderContact.Id, AddAttributes, Notes, ReorderNumber, Quantity.Value, Model.Reorders.ReorderSentReceivedType.Sent, Model.Reorders.ReorderStatusType.Unread, null, true);

                    // All asset ids are passed here, together with the reorder built from the
                    // first one.
                    await _reorderDomainService.CreateNew(reorder.TenantId, AssetIds, reorder);

                    if (MyJobTask != null)
                    {
                        // SetTaskAssetStatus reports whether the job itself changed, so the job is
                        // written only when it is true. The task is written every time.
                        var jobUpdate = MyJobTask.SetTaskAssetStatus(_currentUser, MyJob, Model.Jobs.MyJobTaskAssetStatus.Reordered, AssetIds);
                        if (jobUpdate)
                        {
                            await _jobDomainService.Update(MyJob.TenantId, MyJob.Id, MyJob);
                        }
                        await _jobDomainService.UpdateTask(MyJobTask.TenantId, MyJobTask.JobId, MyJobTask.Id, MyJobTask, true);
                    }
                },
                async () =>
                {
                    // The return checks run in this order: batch, then mass, then failing form,
                    // then asset details. A batch action goes forward to the job task's asset
                    // registry, or to the pinned asset list when there is no task.
                    if (IsBatchAction)
                    {
                        if (MyJobTask != null)
                            await App.BackgroundProcessingService.Navigate<AssetRegistryView>(new AssetRegistryViewMessage(MyJobTask));
                        else
                            await App.BackgroundProcessingService.Navigate<AssetListView>(new AssetSearchCriteria { IsSearchByPinned = true });
                        return;
                    }

                    if (IsMassAction)
                    {
                        if (MyJobTask != null)
                        {
                            // For a mass action with a job task, the registry is marked for
                            // refresh and returned to. Without a task, it goes back to the asset
                            // list without a refresh mark.
                            App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
                            await App.BackgroundProcessingService.GoBack<AssetRegistryView>();
                            return;
                        }
                        await App.BackgroundProcessingService.GoBack<AssetListView>();
                        return;
                    }

                    if (IsFailingForm)
                    {
                        await App.BackgroundProcessingService.GoBack<AssetFormListView>();
                        return;
                    }

                    await App.BackgroundProcessingService.GoBack<AssetDetailsView>();
                }
            );
        }

        /// <summary>
        /// Going back depends on progress. When the reorder-number question has no answer yet, it
        /// simply leaves the wizard.
        /// </summary>
        private async Task OnGoBack()
        {
            if (!UseReorderNumber && !DoNotUseReorderNumber)
            {
                await App.BackgroundProcessingService.GoBack();
            }
            else if (!AddNote && !DoNotAddNote)
            {
                // When there is a number answer but no note answer, the contact selection opens
                // again with this prompt.
                await App.BackgroundProcessingService.Navigate<FieldDetails>
                (
                    this,
                    nameof(ReorderContact),
                    "Please select a reorder contact.",
                    true,
                    false,
                    LoadReorderContactCommand,
                    new Field { DependentRecords = ReorderContacts },
                    false,
                    false,
                    null,
                    ReorderContactCancelCommand,
                    ReorderContactCancelCommand
                );
            }
            else if (IsReady || (!AddAttributes && !DoNotAddAttributes))
            {
                // Once a note answer exists, the note and attribute answers are cleared. With a
                // contact still selected, this makes ShowReorderNotesQuestion true again.
                Notes = null;
                AddNote = false;
                DoNotAddNote = false;
                AddAttributes = false;
                DoNotAddAttributes = false;
            }
        }

        /// <summary>
        /// A null or empty result keeps the current collection, which Load relies on to find that
        /// there are no contacts.
        /// </summary>
        private async Task OnLoadReorderContacts()
        {
            var result = await _reorderContactDomainService.GetAll(_currentUser.TenantId);
            if (result != null && result.Any())
            {
                // Each label is FirstName, a space, then LastName. For example, a contact with a
                // null LastName gets its first name followed by a trailing space.
                ReorderContacts = new ObservableCollection<IdNameValueObject>(result.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.FirstName + " " + x.LastName)));
            }
        }

        /// <summary>
        /// Leaves the note page first, then clears the note answers so that the note question is
        /// open again.
        /// </summary>
        private async Task OnNotesCancel()
        {
            await App.BackgroundProcessingService.GoBack();
            Notes = null;
            AddNote = false;
            DoNotAddNote = false;
        }

        /// <summary>
        /// Cancelling the quantity clears it, leaves the quantity page and opens the reorder-number
        /// entry again.
        /// </summary>
        private async Task OnQuantityCancel()
        {
            Quantity = null;
            await App.BackgroundProcessingService.GoBack();
            await App.BackgroundProcessingService.Navigate<FieldDetails>
            (
                        this,
                        nameof(ReorderNumber),
                        "Order Number",
                        true,
                        false,
                        null,
                        new Field(),
                        false,
                        false,
                        ReorderNumberCompleteCommand,
                        ReorderNumberCancelCommand,
                        ReorderNumberCancelCommand
            );
        }

        /// <summary>
        /// This moves on to contact selection only when a quantity exists, since `is object` is
        /// false for an empty int?.
        /// </summary>
        private async Task OnQuantityComplete()
        {
            if (Quantity is object)
            {
                await App.BackgroundProcessingService.Navigate<FieldDetails>
                (
                    this,
                    nameof(ReorderContact),
                    "Contact",
                    true,
                    false,
                    LoadReorderContactCommand,
                    new Field { DependentRecords = ReorderContacts },
                    false,
                    false,
                    null,
                    ReorderContactCancelCommand,
                    ReorderContactCancelCommand
                );
            }
        }

        /// <summary>
        /// Clears the contact, opens the quantity step again through OnReorderNumberComplete (the
        /// existing Quantity is kept), and then calls GoBack.
        /// </summary>
        private async Task OnReorderContactCancel()
        {
            ReorderContact = null;
            await OnReorderNumberComplete();
            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Clears the number and both of its answers, so the reorder-number question is open again.
        /// </summary>
        private async Task OnReorderNumberCancel()
        {
            ReorderNumber = null;
            UseReorderNumber = false;
            DoNotUseReorderNumber = false;
            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// An empty number does not move on. The quantity defaults to 1 only when it is unset, so
        /// coming back here keeps an earlier entry: 5 stays 5.
        /// </summary>
        private async Task OnReorderNumberComplete()
        {
            if (!string.IsNullOrEmpty(ReorderNumber))
            {
                if (Quantity is null)
                    Quantity = 1;

                await App.BackgroundProcessingService.Navigate<FieldDetails>
                (
                            this,
                            nameof(Quantity),
                            "Quantity",
                            true,
                            false,
                            null,
                            new Field(),
                            false,
                            false,
                            QuantityComnpleteCommand,
                            QuantityCancelCommand,
                            QuantityCancelCommand
                );
            }
        }
    }

    /// <summary>
    /// Carries the asset ids, job context and flags from the calling screen into Load.
    /// </summary>
    public class CreateReorderViewMessage
    {
        /// <summary>
        /// A single asset is wrapped into a one-element array and flagged as neither a mass nor a
        /// batch action.
        /// </summary>
        public CreateReorderViewMessage(string assetId, MyJob myJob = null, MyJobTask myJobTask = null) : this(new string[] { assetId }, false, myJob, myJobTask)
        { }

        public CreateReorderViewMessage(string assetId, MyJob myJob = null, MyJobTask myJobTask = null, bool isFailingForm = false) : this(new string[] { assetId }, false, myJob, myJobTask)
        {
            // The failing-form flag is set after chaining, because the array constructor does not
            // take it.
            IsFailingForm = isFailingForm;
        }

        /// <summary>
        /// IsFailingForm is left false on this path.
        /// </summary>
        public CreateReorderViewMessage(string[] assetIds, bool isMassAction = false, MyJob myJob = null, MyJobTask myJobTask = null, bool isBatchAction = false)
        {
            AssetIds = assetIds;
            IsBatchAction = isBatchAction;
            IsMassAction = isMassAction;
            MyJobTask = myJobTask;
            MyJob = myJob;
        }

        public string[] AssetIds { get; set; }

        public bool IsBatchAction { get; set; }

        public bool IsFailingForm { get; set; }

        public bool IsMassAction { get; set; }

        public MyJob MyJob { get; set; }

        public MyJobTask MyJobTask { get; set; }
    }
}

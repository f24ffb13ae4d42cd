/*
 * Builds a batch list of assets on a mobile screen from barcode scans, RFID tag reads and typed
 * asset numbers, then saves the batch and moves to the next screen. Load stores the
 * CreateBatchViewModel whose flags (CreateAssets, EnterAssetNumber, PinBatch, JobBatch,
 * InspectAssets and others) steer every later step, so it has to run before any scan or confirm.
 * Each input path first checks Items for a duplicate, then SearchAssets queries the asset service,
 * puts found assets at the top of the list, or builds an unsaved placeholder asset when nothing is
 * found and creation is enabled. Confirm runs Save, which creates the placeholders, swaps them for
 * the saved assets, pins them and attaches them to a job task, and then NavigateAfterConfirm.
 * Selection lives in each item's IsSelected flag, and ItemsSelectedCount and HasSelectedItems are
 * refreshed by hand after each change.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.Forms;
    using PribeVio.TESSALink.Mobile.Components;
    using PribeVio.TESSALink.Mobile.Popups;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using PribeVio.TESSALink.Mobile.Views.Shared;
    using PribeVio.TESSALink.Model.Jobs;
    using PribeVio.TESSALink.ViewModels.Services;
    using ObleMex.Rfid.AsciiProtocol;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Rg.Plugins.Popup.Extensions;
    using PribeVio.TESSALink.Model.WorkflowTemplates;

    /// <summary>
    /// Load reads the creation settings from its first argument; the command handlers below then
    /// work on Items using those settings.
    /// </summary>
    public class BatchListViewModel : ViewModel, IViewModel
    {
        #region Private Properties

        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IJobDomainService _jobDomainService;
        private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;
        /// <summary>
        /// Set only by Load and null until then; SearchAssets, Save, OnEnterAssetNumberComplete and
        /// NavigateAfterConfirm read it without a null check, so Load must have run first.
        /// </summary>
        private CreateBatchViewModel _createBatchViewModel = null;
        /// <summary>
        /// OnClear and OnRemoveSelected replace this whole collection rather than changing it, so
        /// the change is raised on Items itself.
        /// </summary>
        private ObservableCollection<BatchListItem<IAsset>> _items = new ObservableCollection<BatchListItem<IAsset>>();
        private int _itemsSelectedCount = 0;
        private string _manualSearchAssetNumber = null;

        #endregion Private Properties

        #region Public Constructors

        public BatchListViewModel(
            ICurrentSessionService currentSessionService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy) : base(currentUser)
        {
            this._currentUser = currentUser;
            this._currentSessionService = currentSessionService;

            // Each proxy is chosen once, here, from the session's connected-services setting, so a
            // later change to that setting does not affect this view model.
            this._assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());
            this._formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(currentSessionService.GetUseConnectedServices());
            this._jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(currentSessionService.GetUseConnectedServices());
            this._workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(currentSessionService.GetUseConnectedServices());

            this.CancelCommand = new RelayCommandAsync(this.OnCancel);
            this.CheckUncheckCommand = new RelayCommand<BatchListItem<IAsset>>(this.OnCheckUncheck);
            this.ClearCommand = new RelayCommand(this.OnClear);
            this.ConfirmCommand = new RelayCommandAsync(this.OnConfirm);
            this.EnterAssetNumberCompleteCommand = new RelayCommandAsync(this.OnEnterAssetNumberComplete);
            this.ManualSearchCommand = new Command(this.OnManualSearch);
            this.ManualSearchCompleteCommand = new RelayCommandAsync(this.OnManualCompleteSearch);
            this.RemoveCommand = new RelayCommand<BatchListItem<IAsset>>(this.OnRemove);
            this.RemoveSelectedCommand = new RelayCommand(this.OnRemoveSelected);
            this.ScanBarcodeCommand = new RelayCommand(this.OnScanBarcode);
            // Only starts the reader; the tags read come back through OnTagRead.
            this.ScanRfidCommand = new AsyncCommand(this.OnScanRfid);
            this.ShowItemActionsCommand = new RelayCommand<BatchListItem<IAsset>>(this.OnShowItemActions);
            this.ChangeSelectionAllItemsCommand = new RelayCommand<bool>(this.OnChangeSelectionAllItems);
        }

        #endregion Public Constructors

        #region Public Properties

        public ICommand CancelCommand { get; set; }
        public ICommand ChangeSelectionAllItemsCommand { get; set; }
        public ICommand CheckUncheckCommand { get; set; }
        public ICommand ClearCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public ICommand EnterAssetNumberCompleteCommand { get; set; }
        /// <summary>
        /// Computed on every read with no backing field, so every handler that changes IsSelected
        /// raises its change notice by hand.
        /// </summary>
        public bool HasSelectedItems
        {
            get
            {
                return this.Items.Any(n => n.IsSelected);
            }
        }
        /// <summary>
        /// Counter fed to the asset number generator and post-incremented in SearchAssets each time
        /// a number is generated, so the first generated asset gets 0, the next 1, and so on; it is
        /// never reset while this view model lives.
        /// </summary>
        public int IncrementalValue { get; private set; }
        public bool IsReady
        {
            get
            {
                // Change notice for this is raised only at the end of the SearchAssets work;
                // removing or clearing items does not raise it.
                return this.Items.Count > 0;
            }
        }
        public bool IsValid => true;
        public ObservableCollection<BatchListItem<IAsset>> Items
        {
            get
            {
                return this._items;
            }
            set
            {
                this.SetProperty(ref this._items, value);
            }
        }
        public int ItemsSelectedCount
        {
            get
            {
                return this._itemsSelectedCount;
            }
            set
            {
                this.SetProperty(ref this._itemsSelectedCount, value);
            }
        }
        public string ManualSearchAssetNumber
        {
            get
            {
                return this._manualSearchAssetNumber;
            }
            set
            {
                this.SetProperty(ref this._manualSearchAssetNumber, value);
            }
        }
        public ICommand ManualSearchCommand { get; set; }
        public ICommand ManualSearchCompleteCommand { get; set; }
        public MyJob MyJob { get; private set; }
        public MyJobTask MyJobTask { get; private set; }
        /// <summary>
        /// Placeholder asset still waiting for a typed number; set in the SearchAssets follow-up
        /// and read by OnEnterAssetNumberComplete.
        /// </summary>
        public Asset NewAsset { get; private set; }
        /// <summary>
        /// Supplied from outside; OnShowItemActions invokes it without a null check, so it has to
        /// be assigned before item actions are toggled.
        /// </summary>
        public Action RefreshListViewCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        public ICommand RemoveSelectedCommand { get; set; }
        public ICommand ScanBarcodeCommand { get; set; }
        public ICommand ScanRfidCommand { get; set; }
        public ICommand ShowItemActionsCommand { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Only the first argument is used, and only when it is a CreateBatchViewModel. For a job
        /// batch with a task, the job and the task are fetched again from the job service by their
        /// ids instead of using the instances on the settings object; Save and NavigateAfterConfirm
        /// use these fetched copies.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Length > 0)
            {
                if (values[0] is CreateBatchViewModel createBatchViewModel)
                {
                    this._createBatchViewModel = createBatchViewModel;
                    if (this._createBatchViewModel.JobBatch && this._createBatchViewModel.MyJobTask != null)
                    {
                        this.MyJob = (MyJob)await this._jobDomainService.GetById(this._currentUser.TenantId, this._createBatchViewModel.MyJob.Id);
                        this.MyJobTask = (MyJobTask)await this._jobDomainService.GetTaskById(this._currentUser.TenantId, this._createBatchViewModel.MyJob.Id, this._createBatchViewModel.MyJobTask.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for reader results. It ignores a null or empty array, warns and stops when more
        /// than one tag arrives, and stops when the tag is already in any listed asset's chip ids;
        /// for example, tag "A" against an item with chip ids ["B","A"] shows the information
        /// message and no search runs.
        /// </summary>
        public async void OnTagRead(string[] rfids)
        {
            if (rfids == null || !rfids.Any())
                return;

            if (rfids.Length > 1)
            {
                await App.AlertService.ShowMessage("Warning", "Multiscan is not avaliable for this feature.");
                return;
            }

            if (this.Items.Any(i => i.Item.ChipId  != null && i.Item.ChipId.Any(c => c == rfids.FirstOrDefault())))
            {
                await App.AlertService.ShowMessage("Information", "Asset with scanned Chip is already on the Batch list.");
                return;
            }

            // The criteria ask for assets whose chipId is in the scanned tags and is not null; the
            // single tag is also passed as chipId, so an asset created for it gets that tag as its
            // chip id.
            var searchCriteria = SearchCriteria<Asset>.CreateNew();

            searchCriteria.AddItem("chipId", SearchCriteriaOperation.In, rfids);
            searchCriteria.AddItem("chipId", SearchCriteriaOperation.IsNotNull);

            await this.SearchAssets(null, rfids.FirstOrDefault(), null, searchCriteria);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the list item for the form or workflow opened on the whole batch, or returns null
        /// when there is no template or neither IsForm nor IsWorkflow is set. Asset ids come from
        /// every item cast to Asset, after Save has replaced new placeholders with saved assets.
        /// </summary>
        private async Task<AssetFormListItemViewModel> CreateBatchMassAction()
        {
            AssetFormListItemViewModel assetFormListItemViewModel = null;

            if (this._createBatchViewModel.Template == null)
            {
                return null;
            }

            if (this._createBatchViewModel.IsForm)
            {
                var form = await this._formDomainService.CreateFromTemplate(this._currentUser.TenantId, this._createBatchViewModel.Template.Id);
                assetFormListItemViewModel = new AssetFormListItemViewModel()
                {
                    AssetIds = this.Items.Select(n => (n.Item as Asset).Id).ToArray(),
                    Form = form as Form,
                    FormStatusLabel = "Started",
                    IsAdHoc = false,
                    IsFormItem = true,
                    IsScheduleItem = false,
                    Name = form.Name,
                    TemplateId = form.FormTemplateId,
                    TenantId = (form as Form).TenantId
                };
            }
            else if (this._createBatchViewModel.IsWorkflow)
            {
                // For a workflow, the template is fetched and a form is started from the form
                // template of its first node; that form gets the workflow id "new::", while the
                // item's name and template id come from the workflow template.
                var workflowTemplate = await this._workflowTemplateDomainService.GetById(this._currentUser.TenantId, this._createBatchViewModel.Template.Id);
                var form = await this._formDomainService.CreateFromTemplate(this._currentUser.TenantId, workflowTemplate.WorkflowTemplateNodes.First().FormTemplate.Id);

                (form as Form).SetWorkflowId("new::");
                
                assetFormListItemViewModel = new AssetFormListItemViewModel()
                {
                    AssetIds = this.Items.Select(n => (n.Item as Asset).Id).ToArray(),
                    Form = form as Form,
                    FormStatusLabel = "Started",
                    IsAdHoc = false,
                    IsScheduleItem = false,
                    IsWorkflowItem = true,
                    Name = workflowTemplate.Name,
                    TemplateId = (workflowTemplate as WorkflowTemplate).Id,
                    TenantId = this._currentUser.TenantId
                };
            }

            return assetFormListItemViewModel;
        }

        /// <summary>
        /// Picks one destination in this order: the inspection form or workflow, the job task's
        /// asset registry, then the pinned asset list. Nothing is opened when none of these applies
        /// or when CreateBatchMassAction returns null.
        /// </summary>
        private async Task NavigateAfterConfirm()
        {
            if (this._createBatchViewModel.InspectAssets)
            {
                var assetFormListItemViewModel = await this.CreateBatchMassAction();

                if (assetFormListItemViewModel != null)
                {
                    AssetFormDetailsViewMessage assetFormDetailsViewMessage;

                    // Job and task are passed only for a job batch whose task was loaded;
                    // otherwise both are null.
                    if (_createBatchViewModel.JobBatch && MyJobTask != null)
                    {
                        assetFormDetailsViewMessage = new AssetFormDetailsViewMessage(assetFormListItemViewModel, true, MyJob, MyJobTask);
                    }
                    else
                    {
                        assetFormDetailsViewMessage = new AssetFormDetailsViewMessage(assetFormListItemViewModel, true, null, null);
                    }

                    await App.BackgroundProcessingService.Navigate<AssetFormDetailsView>(assetFormDetailsViewMessage);
                }
            }
            else if (this._createBatchViewModel.JobBatch && this.MyJobTask != null)
            {
                AssetRegistryViewMessage assetRegistryViewMessage = new AssetRegistryViewMessage(MyJob, MyJobTask);

                await App.BackgroundProcessingService.Navigate<AssetRegistryView>(assetRegistryViewMessage);
            }
            else if (this._createBatchViewModel.PinBatch)
            {
                await App.BackgroundProcessingService.Navigate<AssetListView>(new AssetSearchCriteria() { IsSearchByPinned = true });
            }
        }

        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Sets every item to the same state, then raises HasSelectedItems and recounts, the same
        /// pattern as the other selection handlers.
        /// </summary>
        private void OnChangeSelectionAllItems(bool isSelected)
        {
            foreach (var item in this.Items)
            {
                item.IsSelected = isSelected;
            }

            this.OnPropertyChanged(nameof(this.HasSelectedItems));

            this.ItemsSelectedCount = this.Items.Count(n => n.IsSelected);
        }

        private void OnCheckUncheck(BatchListItem<IAsset> item)
        {
            item.IsSelected = !item.IsSelected;

            this.OnPropertyChanged(nameof(this.HasSelectedItems));

            this.ItemsSelectedCount = this.Items.Count(n => n.IsSelected);
        }

        /// <summary>
        /// Does not reset ItemsSelectedCount or raise HasSelectedItems or IsReady.
        /// </summary>
        private void OnClear()
        {
            this.Items = new ObservableCollection<BatchListItem<IAsset>>();
        }
        private async Task OnConfirm()
        {
            // Save is handed over as the work and NavigateAfterConfirm as the follow-up;
            // navigation relies on the saved assets that Save has put back on the items.
            await App.BackgroundProcessingService.Run(this.Save, this.NavigateAfterConfirm);
        }

        /// <summary>
        /// Completes a placeholder left unnumbered by SearchAssets: sets the typed number, copies
        /// it to the serial number when configured, and adds the asset as a new item. An empty
        /// entry leaves the placeholder out of the batch, because SearchAssets never added it to
        /// Items.
        /// </summary>
        private async Task OnEnterAssetNumberComplete()
        {
            if (!string.IsNullOrEmpty(this.ManualSearchAssetNumber))
            {
                this.NewAsset.SetNumber(this.ManualSearchAssetNumber);

                if (this._createBatchViewModel.CopyAssetNumberToSerialNumber)
                {
                    this.NewAsset.SetSerialNumber(this.NewAsset.Number);
                }

                BatchListItem<IAsset> batchListItem = new BatchListItem<IAsset>(this.NewAsset)
                {
                    IsNew = true,
                    IsBarcodeSearch = !string.IsNullOrEmpty(this.NewAsset.Barcode),
                    IsChipIdSearch = this.NewAsset.HasChipIds
                };

                // The comparison trims and lowercases both sides, so " a-10 " and "A-10" count as
                // the same number and the item is not added twice.
                if (!this.Items.Any(n => n.Item.Number.Trim().ToLower() == this.NewAsset.Number.Trim().ToLower()))
                {
                    this.Items.Add(batchListItem);
                }
            }
        }

        /// <summary>
        /// Rejects the typed text when it matches any listed asset's number or serial number,
        /// trimmed and lowercased, and otherwise searches by number or serial number.
        /// </summary>
        private async Task OnManualCompleteSearch()
        {
            if (this.Items.Any(i => i.Item.Number.Trim().ToLower() == this.ManualSearchAssetNumber?.Trim().ToLower()))
            {
                await App.AlertService.ShowMessage("Information", "Asset with entered Asset # is already on the Batch list.");
                return;
            }

            if (this.Items.Any(i => i.Item.SerialNumber.Trim().ToLower() == this.ManualSearchAssetNumber?.Trim().ToLower()))
            {
                await App.AlertService.ShowMessage("Information", "Asset with entered Serial # is already on the Batch list.");
                return;
            }

            await this.SearchAssets(null, null, this.ManualSearchAssetNumber, null);
        }

        /// <summary>
        /// Clears the previous entry, then opens the FieldDetails editor on the
        /// ManualSearchAssetNumber property, handing it ManualSearchCompleteCommand, which does the
        /// duplicate check and the search.
        /// </summary>
        private async void OnManualSearch()
        {
            Field field = new Field();

            this.ManualSearchAssetNumber = null;

            await App.BackgroundProcessingService.Navigate<FieldDetails>(this, nameof(ManualSearchAssetNumber), "Asset Number", true, false, null, field, false, false, this.ManualSearchCompleteCommand);
        }

        /// <summary>
        /// Removing an item can remove a selected one, so the selection state is refreshed
        /// afterwards.
        /// </summary>
        private void OnRemove(BatchListItem<IAsset> item)
        {
            this.Items.Remove(item);

            this.OnPropertyChanged(nameof(this.HasSelectedItems));

            this.ItemsSelectedCount = this.Items.Count(n => n.IsSelected);
        }

        private void OnRemoveSelected()
        {
            // Keeps only unselected items in a new collection, so the recount below always gives
            // 0.
            this.Items = new ObservableCollection<BatchListItem<IAsset>>(this.Items.Where(n => !n.IsSelected));

            this.OnPropertyChanged(nameof(this.HasSelectedItems));

            this.ItemsSelectedCount = this.Items.Count(n => n.IsSelected);
        }

        private async void OnScanBarcode()
        {
            var barcode = await App.TagReader.ReadBarcode();

            if (string.IsNullOrEmpty(barcode))
            {
                return;
            }

            // Barcodes are compared exactly, case and spaces included, unlike the number checks,
            // which trim and lowercase.
            if (this.Items.Any(i => i.Item.Barcode == barcode))
            {
                await App.AlertService.ShowMessage("Information", "Asset with scanned Barcode is already on the Batch list.");
                return;
            }

            var searchCriteria = SearchCriteria<Asset>.CreateNew();

            searchCriteria.AddItem("barcode", SearchCriteriaOperation.Equal, barcode);

            await this.SearchAssets(barcode, null, null, searchCriteria);
        }

        private async Task OnScanRfid()
        {
            await App.TagReader.ReadTag();
        }

        /// <summary>
        /// At most one item shows its actions. The tapped item's state is read before the loop
        /// because the loop may close it too; tapping the open item closes it, and tapping another
        /// item moves the actions to that item.
        /// </summary>
        private void OnShowItemActions(BatchListItem<IAsset> item)
        {
            bool currentValue = item.IsShowingActions;

            foreach (var currentItem in this.Items.Where(n => n.IsShowingActions))
            {
                currentItem.IsShowingActions = false;
            }

            item.IsShowingActions = !currentValue;

            this.RefreshListViewCommand.Invoke();
        }

        /// <summary>
        /// Creates every new item in one service call and matches each returned asset back to its
        /// item by exact Number. When PinBatch is set, every item's id is pinned in the session.
        /// When a job task was loaded, all items are added to it and the task is sent back to the
        /// job service.
        /// </summary>
        private async Task Save()
        {
            IAsset[] newAssets = new IAsset[] { };

            if (this.Items.Any(n => n.IsNew))
            {
                newAssets = await this._assetDomainService.CreateNew(this._currentUser.TenantId, this.Items.Where(n => n.IsNew).Select(n => n.Item).ToArray());
            }

            foreach (var item in this.Items)
            {
                if (item.IsNew)
                {
                    item.Item = newAssets.FirstOrDefault(n => n.Number == item.Item.Number);
                    item.IsNew = false;
                }

                if (this._createBatchViewModel.PinBatch)
                {
                    this._currentSessionService.PinnedAssets.Add((item.Item as Asset).Id);
                }
            }

            if (this.MyJobTask != null)
            {
                this.MyJobTask.AddAssets(this.Items.Select(n => n.Item).ToArray());

                await this._jobDomainService.UpdateTask(this.MyJobTask.TenantId, this.MyJobTask.JobId, this.MyJobTask.Id, this.MyJobTask, true);
            }
        }

        /// <summary>
        /// The shown callers pass exactly one of barcode, chipId or assetNumber. A typed number is
        /// searched by number or serial number; otherwise the criteria are used. Found assets whose
        /// number is not yet listed go to the top of the list, marked with the kind of search that
        /// found them, and an empty result may produce a placeholder asset.
        /// </summary>
        private async Task SearchAssets(string barcode, string chipId, string assetNumber, SearchCriteria<Asset> searchCriteria)
        {
            // Captured by both lambdas so that the follow-up can see the placeholder built by the
            // work step.
            Asset newAsset = null;

            await App.BackgroundProcessingService.Run(
                async () =>
                {
                    IAsset[] assetsFound = new IAsset[] { };

                    if (!string.IsNullOrEmpty(assetNumber))
                    {
                        assetsFound = await this._assetDomainService.SearchByNumberOrSerialNumber(this._currentUser.TenantId, assetNumber, 1, 1);

                        // With creation off and nothing found, the warning is shown and the return
                        // skips the IsReady notice.
                        if (!this._createBatchViewModel.CreateAssets && assetsFound.Length == 0)
                        {
                            await App.AlertService.ShowMessage("Warning", "This asset number does not exist.");

                            return;
                        }
                    }
                    else
                    {
                        assetsFound = await this._assetDomainService.Search(this._currentUser.TenantId, searchCriteria);
                    }

                    // Found assets already listed under the same trimmed, lowercased number are
                    // skipped.
                    foreach (var item in assetsFound.Where(a => !this.Items.Any(i => i.Item.Number.ToLower().Trim() == a.Number.ToLower().Trim())))
                    {
                        BatchListItem<IAsset> batchListItem = new BatchListItem<IAsset>(item);

                        if (!string.IsNullOrEmpty(barcode))
                        {
                            batchListItem.IsBarcodeSearch = true;
                        }

                        if (!string.IsNullOrEmpty(chipId))
                        {
                            batchListItem.IsChipIdSearch = true;
                        }

                        this.Items.Insert(0, batchListItem);
                    }

                    if (this._createBatchViewModel.CreateAssets && assetsFound.Length == 0)
                    {
                        // The placeholder is built from the asset template with the chosen owner
                        // and location, and is not stored until Save creates it.
                        newAsset = PribeVio.TESSALink.Model.Assets.Asset.CreateNew(this._currentUser.TenantId, this._createBatchViewModel.AssetTemplate).SetOwnerId(this._createBatchViewModel.Owner.Id).SetLocationId(this._createBatchViewModel.Location.Id);

                        BatchListItem<IAsset> batchListItem = new BatchListItem<IAsset>(newAsset)
                        {
                            IsNew = true
                        };

                        if (!string.IsNullOrEmpty(barcode))
                        {
                            newAsset.SetBarcode(barcode);
                            batchListItem.IsBarcodeSearch = true;
                        }

                        if (!string.IsNullOrEmpty(chipId))
                        {
                            newAsset.SetChipId( new string[] { chipId });
                            batchListItem.IsChipIdSearch = true;
                        }

                        // The number comes from the typed entry, otherwise from the generator when
                        // auto-generation is on; otherwise the return leaves the placeholder
                        // unnumbered and out of the list, so the follow-up can ask for a number.
                        if (!string.IsNullOrEmpty(assetNumber))
                        {
                            newAsset.SetNumber(assetNumber);
                            batchListItem.IsNumberSerialSearch = true;
                        }
                        else if (this._createBatchViewModel.AutoGeneratesAssetNumbers)
                        {
                            // For example, with IncrementalValue at 3 the generator gets 3 and the
                            // counter becomes 4.
                            newAsset.SetNumber(this._createBatchViewModel.AssetNumberGenerationModel.Generate(this.IncrementalValue++));
                        }
                        else { return; }

                        // Copying runs after the number is set, so the serial number matches
                        // whichever source the number came from.
                        if (this._createBatchViewModel.CopyAssetNumberToSerialNumber)
                        {
                            newAsset.SetSerialNumber(newAsset.Number);
                        }

                        // Another item may already hold the generated or typed number; in that
                        // case the placeholder is dropped.
                        if (!this.Items.Any(n => n.Item.Number.Trim().ToLower() == newAsset.Number.Trim().ToLower()))
                        {
                            this.Items.Insert(0, batchListItem);
                        }
                    }

                    this.OnPropertyChanged(nameof(this.IsReady));
                },
                async () =>
                {
                    // When EnterAssetNumber is set and the placeholder has no number, it is kept
                    // in NewAsset and the number editor opens with
                    // EnterAssetNumberCompleteCommand, which finishes adding it to the batch.
                    if (this._createBatchViewModel.EnterAssetNumber)
                    {
                        if (newAsset != null && string.IsNullOrEmpty(newAsset.Number))
                        {
                            this.NewAsset = newAsset;
                            this.ManualSearchAssetNumber = null;

                            Field field = new Field();

                            await App.BackgroundProcessingService.Navigate<FieldDetails>(this, nameof(ManualSearchAssetNumber), "Asset Number", true, false, null, field, false, false, this.EnterAssetNumberCompleteCommand);
                        }
                    }
                }
            );
        }

        #endregion Private Methods
    }
}

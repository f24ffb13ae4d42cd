/*
 * Drives a screen for finding asset templates and picking one to build an asset from. Load either
 * shows a list already placed in Data, or resets the filters and picks the tenant context that
 * matches the current user. OnSearch turns the filter properties into criteria through
 * BuildSearchCriteria, fetches page 1 of 50 from the asset template domain service, and starts
 * loading images; OnSearchMore appends later pages of 50. Choosing a template, confirming or
 * cancelling sets NavigateToCreateAsset and SelectedAssetTemplate, raises Completed so listeners
 * can read them, and only then navigates back.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Assets
{
    /// <summary>
    /// Data, CanSearch and SearchCommand come from the ListViewModel base, while the tag,
    /// manufacturer and context lists are read from MainContentsViewModel rather than kept in this
    /// class.
    /// </summary>
    public class AssetTemplateListViewModel : ListViewModel<AssetTemplate>, IAssetTemplateListViewModel
    {
        private readonly IAlertService _alertService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ITranslationService _translationService;
        private IdNameValueObject _context;
        private ObservableCollection<IdNameValueObject> _contextTenants;
        private string _descriptionSearchCriteria;
        private bool _hasDiagramSearchCriteria;
        private bool _hasImageSearchCriteria;
        private bool _hasSelectedItems;
        private bool _isFromAssetTemplate = true;
        private bool _isGlobalSearchCriteria;
        private bool _isMasterTemplateSearchCriteria;
        private ILoadingService _loadingService;
        private ObservableCollection<IdNameValueObject> _manufacturers;
        private IdNameValueObject _manufacturerSearchCriteria;
        private string _modelNumberSearchCriteria;
        private INavigationService _navigationService;
        private string _partNumberSearchCriteria;
        private AssetTemplate _selectedItem;
        private ObservableCollection<IAssetTemplate> _selectedItems;
        private ObservableCollection<TenantIdNameValueObject> _tags;
        private ObservableCollection<TenantIdNameValueObject> _tagSearchCriteria;

        /// <summary>
        /// Every service argument is required, and a null one throws TESSALinkException carrying
        /// the parameter's name; currentUser goes straight to the base. SearchMoreCommand is the
        /// only command built with a can-execute check, CanLoadMoreItems.
        /// </summary>
        public AssetTemplateListViewModel(ICurrentUser currentUser, IAlertService alertService, ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy, IExceptionHandlerService exceptionHandlerService, ILoadingService loadingService, INavigationService navigationService, ITranslationService translationService) : base(currentUser)
        {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            SearchCommand = new RelayCommand(OnSearch);
            SearchMoreCommand = new RelayCommand(OnSearchMore, CanLoadMoreItems);
            SelectCategoryCommand = new RelayCommand(OnSelectCategory);
            DeleteTagCommand = new RelayCommand<TenantIdNameValueObject>(OnDeleteTag);
            ClearManufacturerCommand = new RelayCommand(OnClearManufacturer);
            ClearTagCommand = new RelayCommand(OnClearTag);
            CancelCommand = new RelayCommand(OnCancel);
            CreateFromAssetTemplateCommand = new RelayCommand<AssetTemplate>(OnCreateFromAssetTemplate);
            ConfirmCommand = new RelayCommand(OnConfirm);
            ClearCommand = new RelayCommand(OnClear);
        }

        /// <summary>
        /// The events start with empty handlers, so raising them with no subscriber does nothing
        /// instead of throwing a NullReferenceException.
        /// </summary>
        public event Action Completed = () => { };

        public event Action<IdNameValueObject, AssetTemplate> CreateFromAssetTemplate = (n, e) => { };

        public event Action CreateNew = () => { };

        public event Action DataLoaded = () => { };

        /// <summary>
        /// The default handler returns a task whose result is null, which OnSelectCategory treats
        /// as "nothing chosen", so an unsubscribed screen adds no tags.
        /// </summary>
        public event Func<Task<Tag[]>> SelectCategory = () => { return Task.FromResult<Tag[]>(null); };

        public RelayCommand CancelCommand { get; set; }

        public RelayCommand ClearManufacturerCommand { get; protected set; }

        public RelayCommand ClearTagCommand { get; set; }

        public RelayCommand ConfirmCommand { get; set; }

        /// <summary>
        /// Tenant whose templates are searched. OnSearch refuses to run while it is null, and Load
        /// sets it from ContextTenants.
        /// </summary>
        public IdNameValueObject Context
        {
            get => _context;
            set => SetProperty(ref _context, value);
        }

        /// <summary>
        /// Read from MainContentsViewModel on every access, so ShowContext reflects whatever list
        /// is current there.
        /// </summary>
        public ObservableCollection<IdNameValueObject> ContextTenants => MainContentsViewModel.Context;

        public RelayCommand<AssetTemplate> CreateFromAssetTemplateCommand { get; set; }

        public RelayCommand<TenantIdNameValueObject> DeleteTagCommand { get; set; }

        public string DescriptionSearchCriteria
        {
            get => _descriptionSearchCriteria;
            set => SetProperty(ref _descriptionSearchCriteria, value);
        }

        public bool HasDiagramSearchCriteria
        {
            get => _hasDiagramSearchCriteria;
            set => SetProperty(ref _hasDiagramSearchCriteria, value);
        }

        public bool HasImageSearchCriteria
        {
            get => _hasImageSearchCriteria;
            set => SetProperty(ref _hasImageSearchCriteria, value);
        }

        public bool HasSelectedItems
        {
            get => _hasSelectedItems;
            set => SetProperty(ref _hasSelectedItems, value);
        }

        public bool IsFromAssetTemplate { get => _isFromAssetTemplate; set => SetProperty(ref _isFromAssetTemplate, value); }

        public bool IsGlobalSearchCriteria
        {
            get => _isGlobalSearchCriteria;
            set => SetProperty(ref _isGlobalSearchCriteria, value);
        }

        public bool IsMasterTemplateSearchCriteria
        {
            get => _isMasterTemplateSearchCriteria;
            set => SetProperty(ref _isMasterTemplateSearchCriteria, value);
        }

        public ObservableCollection<IdNameValueObject> Manufacturers => MainContentsViewModel.Manufacturers;

        /// <summary>
        /// Also re-evaluates SearchCommand's can-execute state, as NumberSearchCriteria and
        /// TagSearchCriteria do; the other filters do not.
        /// </summary>
        public IdNameValueObject ManufacturerSearchCriteria
        {
            get => _manufacturerSearchCriteria;
            set
            {
                SetProperty(ref _manufacturerSearchCriteria, value);

                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public string ModelNumberSearchCriteria
        {
            get => _modelNumberSearchCriteria;
            set => SetProperty(ref _modelNumberSearchCriteria, value);
        }

        /// <summary>
        /// OnConfirm and OnCreateFromAssetTemplate set this true, and OnCancel and Load set it
        /// false, before Completed is raised, so listeners know whether to go on to asset creation.
        /// </summary>
        public bool NavigateToCreateAsset { get; private set; }

        /// <summary>
        /// Shares its backing field with PartNumberSearchCriteria, so setting either changes both;
        /// only this one also re-evaluates SearchCommand.
        /// </summary>
        public string NumberSearchCriteria
        {
            get => _partNumberSearchCriteria;
            set
            {
                SetProperty(ref _partNumberSearchCriteria, value);

                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public string PartNumberSearchCriteria
        {
            get => _partNumberSearchCriteria;
            set => SetProperty(ref _partNumberSearchCriteria, value);
        }

        public RelayCommand SearchMoreCommand { get; protected set; }

        public RelayCommand SelectCategoryCommand { get; set; }

        /// <summary>
        /// Template picked through CreateFromAssetTemplateCommand; Load clears it when it shows a
        /// list that was handed in.
        /// </summary>
        public AssetTemplate SelectedAssetTemplate { get; set; }

        public AssetTemplate SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public ObservableCollection<IAssetTemplate> SelectedItems => _selectedItems ?? (_selectedItems = new ObservableCollection<IAssetTemplate>());

        public RelayCommand SelectLocationCommand { get; set; }

        /// <summary>
        /// False when ContextTenants is null, because a lifted comparison against null yields
        /// false, and false when the list holds one tenant; two tenants give true.
        /// </summary>
        public bool ShowContext => ContextTenants?.Count > 1;

        public ObservableCollection<TenantIdNameValueObject> Tags => MainContentsViewModel.Tags;

        /// <summary>
        /// The getter creates an empty collection on demand, so reading never returns null even
        /// after the setter stores null. Callers replace the whole collection instead of editing
        /// it, so that the setter runs and SearchCommand is re-evaluated.
        /// </summary>
        public ObservableCollection<TenantIdNameValueObject> TagSearchCriteria
        {
            get => _tagSearchCriteria ?? (_tagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>());
            set
            {
                SetProperty(ref _tagSearchCriteria, value);

                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True when at least one filter produced a criteria item. Empty strings and unchecked
        /// flags add none, so right after ClearSearchCriteria this is false.
        /// </summary>
        public bool HasSearchCriteria()
        {
            return BuildSearchCriteria().Items.Any();
        }

        /// <summary>
        /// Works in two modes: when Data was filled before the screen loads, it shows that list
        /// with searching turned off; otherwise it enables searching, empties the results and
        /// filters, and chooses the context. Being async void, it cannot be awaited and its
        /// exceptions do not reach the caller.
        /// </summary>
        public async void Load()
        {
            if (Data != null)
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("AssetTemplates"));
                NavigateToCreateAsset = false;
                SelectedAssetTemplate = null;
                CanSearch = false;
                Data = new ObservableCollection<AssetTemplate>(Data);
                // Image loading is started without being awaited, so the popup closes and
                // DataLoaded fires while images may still be arriving.
                Task.Run(async () => await LoadAssetImages());
                await _loadingService.HideLoadingPopup();
                DataLoaded();
                await _loadingService.HideLoadingPopup();
            }
            else
            {
                CanSearch = true;
                Data = null;
                ClearSearchCriteria();

                if (ContextTenants != null && ContextTenants.Any())
                {
                    // Only the tenant that matches the current user's TenantId is chosen. If that
                    // tenant is absent, Context keeps its earlier value, possibly null, and
                    // OnSearch then refuses to search.
                    IdNameValueObject context = ContextTenants.FirstOrDefault(x => x.Id == CurrentUser.TenantId);

                    if (context != null)
                    {
                        // A new object is built from the user's tenant id and the list entry's
                        // name, rather than reusing the entry itself.
                        Context = IdNameValueObject.CreateNew(CurrentUser.TenantId, context.Name);
                    }
                }

                DataLoaded();
            }
        }

        /// <summary>
        /// Completed is raised before GoBack is awaited, so listeners read NavigateToCreateAsset as
        /// false.
        /// </summary>
        public async void OnCancel()
        {
            NavigateToCreateAsset = false;
            Completed();
            await _navigationService.GoBack();
        }

        /// <summary>
        /// Unlike OnCreateFromAssetTemplate, this flags asset creation but leaves
        /// SelectedAssetTemplate as it is.
        /// </summary>
        public async void OnConfirm()
        {
            NavigateToCreateAsset = true;
            Completed();
            await _navigationService.GoBack();
        }

        public void Refresh()
        {
            OnRefresh();
        }

        /// <summary>
        /// Leaves Data empty but non-null, so CanLoadMoreItems turns false because the count is
        /// zero.
        /// </summary>
        protected override async void OnClear()
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("AssetTemplates"));
            ClearSearchCriteria();
            Data = new ObservableCollection<AssetTemplate>();
            await _loadingService.HideLoadingPopup();
        }

        /// <summary>
        /// OnSearch is async void and returns at its first pending await, so this hide can run
        /// before the search finishes; OnSearch also shows and hides its own popup.
        /// </summary>
        protected override async void OnRefresh()
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("AssetTemplates"));
            OnSearch();
            await _loadingService.HideLoadingPopup();
        }

        /// <summary>
        /// Always fetches page 1 and replaces Data, whereas OnSearchMore appends.
        /// </summary>
        protected override async void OnSearch()
        {
            // Checked before the popup is shown, so this early return needs no hide.
            if (Context == null)
            {
                await _alertService.ShowError(_translationService.Translate("InitialSyncNotCompletedPleaseSyncBeforeContinuing"));
                return;
            }

            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("AssetTemplates"));

                ISearchCriteria<AssetTemplate> searchCriteria = BuildSearchCriteria();
                // The page size of 50 matches the 50 used in CanLoadMoreItems and in OnSearchMore,
                // and paging relies on all three agreeing.
                searchCriteria.PageSize = 50;
                searchCriteria.PageNumber = 1;

                // The service proxy is chosen on each call from the session's connected-services
                // setting. Results are sorted by model number here, after the page is fetched, so
                // the ordering holds within the page only.
                IEnumerable<AssetTemplate> data = (await _domainServiceProxy
                    .GetServiceProxy<IAssetTemplateDomainService>(_currentSessionService.GetUseConnectedServices())
                    .Search(Context.Id, searchCriteria, true))
                    .Cast<AssetTemplate>()
                    .OrderBy(x => x.ModelNumber);

                Data = new ObservableCollection<AssetTemplate>(data);

                Task.Run(async () => await LoadAssetImages());
                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                // The popup is hidden first, then the exception goes to the shared handler rather
                // than escaping the async void method.
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Adds one item for each filter that is set, and two for tags; text filters match by
        /// containment. For example, model number "AB" with the image box ticked yields a
        /// modelNumber Contains item and an image.internalName IsNotNull item.
        /// </summary>
        private ISearchCriteria<AssetTemplate> BuildSearchCriteria()
        {
            SearchCriteria<AssetTemplate> searchCriteria = new SearchCriteria<AssetTemplate>();

            if (!string.IsNullOrEmpty(ModelNumberSearchCriteria))
            {
                searchCriteria.AddItem("modelNumber", SearchCriteriaOperation.Contains, ModelNumberSearchCriteria);
            }

            if (!string.IsNullOrEmpty(PartNumberSearchCriteria))
            {
                searchCriteria.AddItem("partNumber", SearchCriteriaOperation.Contains, PartNumberSearchCriteria);
            }

            if (!string.IsNullOrEmpty(DescriptionSearchCriteria))
            {
                searchCriteria.AddItem("description", SearchCriteriaOperation.Contains, DescriptionSearchCriteria);
            }

            if (TagSearchCriteria != null && TagSearchCriteria.Any())
            {
                // Tags add a membership test on their ids plus a not-null test on the same field.
                searchCriteria.AddItem("tagIds", SearchCriteriaOperation.In, TagSearchCriteria.Select(x => x.Id).ToArray());
                searchCriteria.AddItem("tagIds", SearchCriteriaOperation.IsNotNull, null);
            }

            if (ManufacturerSearchCriteria != null)
            {
                searchCriteria.AddItem("manufacturerId", SearchCriteriaOperation.Contains, ManufacturerSearchCriteria.Id);
            }

            if (HasDiagramSearchCriteria)
            {
                searchCriteria.AddItem("diagram.internalName", SearchCriteriaOperation.IsNotNull, null);
            }

            if (HasImageSearchCriteria)
            {
                searchCriteria.AddItem("image.internalName", SearchCriteriaOperation.IsNotNull, null);
            }

            if (IsMasterTemplateSearchCriteria)
            {
                searchCriteria.AddItem("isMasterTemplate", SearchCriteriaOperation.Equal, true);
            }

            if (IsGlobalSearchCriteria)
            {
                // Templates that have no tenant id count as global.
                searchCriteria.AddItem("tenantId", SearchCriteriaOperation.IsNull, null);
            }

            return searchCriteria;
        }

        /// <summary>
        /// A positive count that is a multiple of 50 is taken to mean the last page was full: 50 or
        /// 100 items allow more, while 73 items or an empty list do not. A total that is an exact
        /// multiple of 50 only because the last page happened to be full still allows one more
        /// request.
        /// </summary>
        private bool CanLoadMoreItems()
        {
            return (Data != null && Data.Count > 0 && Data.Count % 50 == 0);
        }

        /// <summary>
        /// Clearing the tag and manufacturer filters through their setters also re-evaluates
        /// SearchCommand.
        /// </summary>
        private void ClearSearchCriteria()
        {
            ModelNumberSearchCriteria = string.Empty;
            PartNumberSearchCriteria = string.Empty;
            DescriptionSearchCriteria = string.Empty;
            TagSearchCriteria = null;
            ManufacturerSearchCriteria = null;
            HasDiagramSearchCriteria = false;
            HasImageSearchCriteria = false;
            IsMasterTemplateSearchCriteria = false;
            IsGlobalSearchCriteria = false;
        }

        /// <summary>
        /// Walks Data by index and fills ImageBytes for each template that has an image name,
        /// fetching the file by the template's own tenant and the image's internal name. A template
        /// with no image, or whose file comes back null, keeps its ImageBytes. Data is read again
        /// on every pass, so a collection that is replaced or grows while this runs changes what is
        /// walked.
        /// </summary>
        private async Task LoadAssetImages()
        {
            for (int i = 0; i < Data.Count; i++)
            {
                if (Data[i].Image != null && !string.IsNullOrEmpty(Data[i].Image.InternalName))
                {
                    Ignite.Domain.Files.File file = await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).GetFileByName(Data[i].TenantId, Data[i].Image.InternalName);

                    if (file != null)
                    {
                        Data[i].ImageBytes = file.Contents;
                    }
                }
            }
        }

        private void OnClearManufacturer()
        {
            ManufacturerSearchCriteria = null;
        }

        private void OnClearTag()
        {
            TagSearchCriteria = null;
        }

        /// <summary>
        /// Records the chosen template and flags asset creation before raising Completed, so
        /// listeners can read both.
        /// </summary>
        private async void OnCreateFromAssetTemplate(AssetTemplate assetTemplate)
        {
            SelectedAssetTemplate = assetTemplate;
            NavigateToCreateAsset = true;
            Completed();
            await _navigationService.GoBack();
        }

        /// <summary>
        /// Removes the tag through a copied list and assigns a new collection so the
        /// TagSearchCriteria setter runs; a tag that is not in the criteria is ignored.
        /// </summary>
        private void OnDeleteTag(TenantIdNameValueObject tag)
        {
            if (TagSearchCriteria != null && TagSearchCriteria.Any() && TagSearchCriteria.Contains(tag))
            {
                List<TenantIdNameValueObject> tagSearchCriteria = TagSearchCriteria.ToList();
                tagSearchCriteria.Remove(tag);
                TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>(tagSearchCriteria);
            }
        }

        /// <summary>
        /// A null result from SelectCategory means nothing was chosen. Picked tags are converted
        /// and merged into the criteria, skipping any tag the list's Contains already finds; for
        /// example, criteria {A} plus picks {A, B} gives {A, B}.
        /// </summary>
        private async void OnSelectCategory()
        {
            Tag[] selectedTags = await SelectCategory();

            if (selectedTags == null)
            {
                return;
            }

            if (TagSearchCriteria == null)
            {
                TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>(selectedTags.Select(x => TenantIdNameValueObject.CreateNew(x.Id, x.Name, x.TenantId)));
            }
            else
            {
                List<TenantIdNameValueObject> tagSearchCriteria = TagSearchCriteria.ToList();

                foreach (Tag tag in selectedTags)
                {
                    TenantIdNameValueObject tagSelected = TenantIdNameValueObject.CreateNew(tag.Id, tag.Name, tag.TenantId);

                    if (!tagSearchCriteria.Contains(tagSelected))
                    {
                        tagSearchCriteria.Add(tagSelected);
                    }
                }

                TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>(tagSearchCriteria);
            }
        }

        /// <summary>
        /// Requests the next page based on the current count and appends it to Data without
        /// sorting.
        /// </summary>
        protected async void OnSearchMore()
        {
            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("AssetTemplates"));

                ISearchCriteria<AssetTemplate> searchCriteria = BuildSearchCriteria();
                searchCriteria.PageSize = 50;
                // The page number is the count divided by 50, plus one: 50 items request page 2,
                // and 100 items request page 3. Integer division drops any remainder, so 73 items
                // would request page 2 again, which is the case CanLoadMoreItems keeps from
                // running.
                searchCriteria.PageNumber = (Data?.Count / searchCriteria.PageSize) + 1;

                // Each fetched template is added to the existing Data one at a time, so listeners
                // see individual add notifications rather than a new collection.
                new ObservableCollection<AssetTemplate>((await _domainServiceProxy
                    .GetServiceProxy<IAssetTemplateDomainService>(_currentSessionService.GetUseConnectedServices())
                    .Search(Context.Id, searchCriteria, true))
                    .Cast<AssetTemplate>())
                    .ToList()
                    .ForEach(Data.Add);

                Task.Run(async () => await LoadAssetImages());

                // Unlike OnSearch, this method raises DataLoaded after the page is appended.
                DataLoaded();
                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }
    }
}

/*
 * Lets the user search asset templates, pick one and hand it back to a create-asset or
 * create-batch screen. Load records which of those two parent view models opened the screen and
 * the template it held. Confirm writes the current selection back to that parent. Cancel restores
 * the old template here, clears the parent's template and switches off its create-from-template
 * flag. Search builds criteria from the SearchBy flags through BuildSearchCriteria, and in "any"
 * mode it repeats the search field by field until something matches. Images for the results are
 * then fetched in a separate task and stored on each result's image where a file is found.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;

using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Acts as a screen view model through IViewModel. The SetProperty calls in every setter come
    /// from the DomainObject base.
    /// </summary>
    public class AssetTemplateListViewModel : DomainObject, Mobile.ViewModels.IViewModel
    {
        #region Fields

        public string _searchString;

        /// <summary>
        /// Service proxies are resolved once in the constructor. The tag and manufacturer services
        /// are used only to turn the search text into id filters on templates.
        /// </summary>
        private readonly IAssetTemplateDomainService _assetTemplateDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;
        private readonly IManufacturerDomainService _manufacturerDomainService;
        private readonly ITagDomainService _tagDomainService;

        /// <summary>
        /// This is the template picked in the list. Search resets it to null, and Cancel or Clear
        /// put OriginalAssetTemplate back into it.
        /// </summary>
        private IAssetTemplate _assetTemplate;
        private ObservableCollection<IAssetTemplate> _assetTemplates;
        /// <summary>
        /// These are the parent screens. Load sets the one that matches the type of its first
        /// argument, and Confirm and Cancel write back to whichever is non-null.
        /// </summary>
        private CreateAssetViewModel _createAssetViewModel;
        private CreateBatchViewModel _createBatchViewModel;
        private IAssetTemplate _originalAssetTemplate;

        /// <summary>
        /// SearchByAny starts a priority chain. Otherwise the first true flag, in the order model
        /// number, part number, description, tag, manufacturer, picks the single field searched.
        /// Model number is on by default.
        /// </summary>
        private bool _searchByAny;
        private bool _searchByDescription;
        private bool _searchByManufacturer;
        private bool _searchByModelNumber = true;
        private bool _searchByPartNumber;
        private bool _searchByTag;

        #endregion

        #region Constructors

        /// <summary>
        /// Each domain service proxy is requested with the session's GetUseConnectedServices()
        /// value, which is read again for every proxy.
        /// </summary>
        public AssetTemplateListViewModel(
            ICurrentSessionService currentSessionService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy)
        {
            _currentUser = currentUser;
            _assetTemplateDomainService =
                domainServiceProxy.GetServiceProxy<IAssetTemplateDomainService>(
                    currentSessionService.GetUseConnectedServices());
            _fileDomainService =
                domainServiceProxy.GetServiceProxy<IFileDomainService>(currentSessionService.GetUseConnectedServices());
            _manufacturerDomainService =
                domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(
                    currentSessionService.GetUseConnectedServices());
            _tagDomainService =
                domainServiceProxy.GetServiceProxy<ITagDomainService>(currentSessionService.GetUseConnectedServices());

            // Cancel, Confirm and Search run as asynchronous relay commands. Clear only resets
            // local state and uses the synchronous RelayCommand.
            CancelCommand = new RelayCommandAsync(OnCancel);
            ClearCommand = new RelayCommand(OnClear);
            ConfirmCommand = new RelayCommandAsync(OnConfirm);
            SearchCommand = new RelayCommandAsync(OnSearch);
        }

        #endregion

        #region Properties

        public IAssetTemplate AssetTemplate
        {
            get
            {
                return _assetTemplate;
            }
            set
            {
                SetProperty(ref _assetTemplate, value);
            }
        }

        public ObservableCollection<IAssetTemplate> AssetTemplates
        {
            get { return _assetTemplates; }
            set
            {
                SetProperty(ref _assetTemplates, value);
            }
        }

        public ICommand CancelCommand
        {
            get;
            set;
        }

        public ICommand ClearCommand
        {
            get;
            set;
        }

        public ICommand ConfirmCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Always true, so confirming is never blocked, even when no template is selected.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Holds the template the parent had when Load ran. Cancel and Clear restore it into
        /// AssetTemplate.
        /// </summary>
        public IAssetTemplate OriginalAssetTemplate
        {
            get
            {
                return _originalAssetTemplate;
            }
            set
            {
                SetProperty(ref _originalAssetTemplate, value);
            }
        }

        public bool SearchByAny
        {
            get { return _searchByAny; }
            set
            {
                SetProperty(ref _searchByAny, value);
            }
        }

        public bool SearchByDescription
        {
            get { return _searchByDescription; }
            set
            {
                SetProperty(ref _searchByDescription, value);
            }
        }

        public bool SearchByManufacturer
        {
            get { return _searchByManufacturer; }
            set
            {
                SetProperty(ref _searchByManufacturer, value);
            }
        }

        public bool SearchByModelNumber
        {
            get { return _searchByModelNumber; }
            set
            {
                SetProperty(ref _searchByModelNumber, value);
            }
        }

        public bool SearchByPartNumber
        {
            get { return _searchByPartNumber; }
            set
            {
                SetProperty(ref _searchByPartNumber, value);
            }
        }

        public bool SearchByTag
        {
            get { return _searchByTag; }
            set
            {
                SetProperty(ref _searchByTag, value);
            }
        }

        public ICommand SearchCommand
        {
            get;
            set;
        }

        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                SetProperty(ref _searchString, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the first argument is inspected. A CreateAssetViewModel or CreateBatchViewModel
        /// becomes the parent, and its current AssetTemplate is kept as OriginalAssetTemplate. Any
        /// other value, or no arguments at all, leaves both parents null, so Confirm and Cancel
        /// have no parent to update.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                // CreateAssetViewModel
                if (values[0] is CreateAssetViewModel)
                {
                    _createAssetViewModel = (CreateAssetViewModel)values[0];
                    OriginalAssetTemplate = _createAssetViewModel.AssetTemplate;
                }

                // CreateBatchViewModel
                if (values[0] is CreateBatchViewModel)
                {
                    _createBatchViewModel = (CreateBatchViewModel)values[0];
                    OriginalAssetTemplate = _createBatchViewModel.AssetTemplate;
                }
            }
        }

        /// <summary>
        /// Adds one filter to searchCriteria for the current mode and returns whether the priority
        /// chain should go on. With an empty SearchString nothing is added and the incoming flag
        /// comes back unchanged. Example: SearchByAny with the text "abc" adds a modelNumber
        /// Contains "abc" filter, leaves SearchByPartNumber set and returns true. The next call
        /// then filters on part number.
        /// </summary>
        private async Task<bool> BuildSearchCriteria(bool wasSearchingByPriority, SearchCriteria<AssetTemplate> searchCriteria)
        {
            var isSearchingByPriority = wasSearchingByPriority;
            if (!String.IsNullOrEmpty(SearchString))
            {
                // Entering priority mode swaps SearchByAny for SearchByModelNumber, so the else-if
                // chain below starts at the first field.
                if (SearchByAny)
                {
                    isSearchingByPriority = true;
                    SearchByAny = false;
                    SearchByModelNumber = true;
                }

                // Because of the else-if chain, only one field is filtered per call, even when
                // several flags are set.
                if (SearchByModelNumber)
                {
                    searchCriteria.AddItem("modelNumber",
                        SearchCriteriaOperation.Contains,
                        SearchString);
                    if (isSearchingByPriority)
                    {
                        SearchByModelNumber = false;
                        SearchByPartNumber = true;
                    }
                }
                else if (SearchByPartNumber)
                {
                    searchCriteria.AddItem("partNumber",
                         SearchCriteriaOperation.Contains,
                         SearchString);
                    if (isSearchingByPriority)
                    {
                        SearchByPartNumber = false;
                        SearchByDescription = true;
                    }
                }
                else if (SearchByDescription)
                {
                    searchCriteria.AddItem("description",
                         SearchCriteriaOperation.Contains,
                         SearchString);
                    if (isSearchingByPriority)
                    {
                        SearchByDescription = false;
                        SearchByTag = true;
                    }
                }
                else if (SearchByTag)
                {
                    // Tags are matched by name first. Templates are then filtered on the ids of
                    // the matching tags.
                    var tagSearchCriteria = SearchCriteria<Tag>.CreateNew();
                    tagSearchCriteria.AddItem("name",
                        SearchCriteriaOperation.Contains,
                        SearchString);
                    var tagResult = await _tagDomainService.Search(tagSearchCriteria, true);
                    if (isSearchingByPriority)
                    {
                        SearchByTag = false;
                        SearchByManufacturer = true;
                    }

                    // No matching tag gives an empty id filter, so this pass finds nothing and,
                    // in priority mode, the loop moves on to makers.
                    if (!tagResult.Any())
                    {
                        searchCriteria.AddItem("tagIds",
                            SearchCriteriaOperation.In,
                            tagResult.Select(n => ((DomainEntity)n).Id));
                        return isSearchingByPriority;
                    }

                    searchCriteria.AddItem("tagIds",
                        SearchCriteriaOperation.In,
                        tagResult.Select(n => ((DomainEntity)n).Id));
                }
                else if (SearchByManufacturer)
                {
                    // Makers use the same two-step lookup: names that contain the text give the
                    // set of manufacturerId values.
                    var manufacturerSearchCriteria = SearchCriteria<Manufacturer>.CreateNew();
                    manufacturerSearchCriteria.AddItem("name",
                        SearchCriteriaOperation.Contains,
                        SearchString);
                    var manufacturerResult = await _manufacturerDomainService.Search(manufacturerSearchCriteria, true);
                    // Manufacturer is the last field, so priority mode ends here. The returned
                    // flag is false and SearchByAny is set again for the next search.
                    if (isSearchingByPriority)
                    {
                        SearchByManufacturer = false;
                        SearchByAny = true;
                        isSearchingByPriority = false;
                    }

                    // Outside priority mode, or at the end of the chain, this returns false with
                    // an empty id filter, so the caller's search finds nothing.
                    if (!manufacturerResult.Any())
                    {
                        searchCriteria.AddItem("manufacturerId",
                            SearchCriteriaOperation.In,
                            manufacturerResult.Select(n => ((DomainEntity)n).Id));
                        return isSearchingByPriority;
                    }

                    searchCriteria.AddItem("manufacturerId",
                        SearchCriteriaOperation.In,
                        manufacturerResult.Select(n => ((DomainEntity)n).Id));
                }
            }

            // Reached for plain field filters, for tag or manufacturer lookups that had matches,
            // and for an empty search string.
            return isSearchingByPriority;
        }

        /// <summary>
        /// Fills the image bytes of each listed template whose Image has an internal name. It makes
        /// one GetFileByName call at a time, in list order, using the template's own tenant id.
        /// Each item is cast to AssetTemplateProjection. A file that isn't found leaves FileBytes
        /// as it was.
        /// </summary>
        private async Task LoadAssetTemplateImages()
        {
            for (var index = 0; index < AssetTemplates.Count; index++)
            {
                if (AssetTemplates[index].Image != null &&
                    !String.IsNullOrEmpty(AssetTemplates[index].Image.InternalName))
                {
                    var assetTemplateImage =
                        await _fileDomainService.GetFileByName(((AssetTemplateProjection)AssetTemplates[index]).TenantId, AssetTemplates[index].Image.InternalName);
                    if (assetTemplateImage != null)
                    {
                        ((AssetTemplateProjection)AssetTemplates[index]).Image.FileBytes = assetTemplateImage.Contents;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the original template back here. On the parent, it clears the template and turns
        /// off creation from it (CreateAssetFromTemplate or CreateAssets) before navigating back.
        /// </summary>
        private async Task OnCancel()
        {
            AssetTemplate = _originalAssetTemplate;

            if (_createAssetViewModel != null)
            {
                _createAssetViewModel.AssetTemplate = null;
                _createAssetViewModel.CreateAssetFromTemplate = false;
            }

            if (_createBatchViewModel != null)
            {
                _createBatchViewModel.AssetTemplate = null;
                _createBatchViewModel.CreateAssets = false;
            }

            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Unlike the constructor default, every search flag ends up false here, model number
        /// included. Until a flag is set again, BuildSearchCriteria adds no filter.
        /// </summary>
        private void OnClear()
        {
            AssetTemplate = _originalAssetTemplate;
            AssetTemplates = null;
            SearchByModelNumber = false;
            SearchByAny = false;
            SearchByDescription = false;
            SearchByManufacturer = false;
            SearchByPartNumber = false;
            SearchByTag = false;
            SearchString = null;
        }

        /// <summary>
        /// Passes the selection, which may be null, to the parent and navigates back. The parent's
        /// create flags are left as they are.
        /// </summary>
        private async Task OnConfirm()
        {
            if (_createAssetViewModel != null)
            {
                _createAssetViewModel.AssetTemplate = AssetTemplate;
            }

            if (_createBatchViewModel != null)
            {
                _createBatchViewModel.AssetTemplate = AssetTemplate;
            }

            await App.BackgroundProcessingService.GoBack();
        }

        private async Task OnSearch()
        {
            await App.BackgroundProcessingService.Run(Search);
        }

        /// <summary>
        /// Clears the selection, then builds and runs one template search per pass, scoped to the
        /// current user's tenant. Outside priority mode the loop runs once. In priority mode it
        /// repeats while the last pass found no templates, and each pass tries the next field.
        /// Example: with SearchByAny and text that matches only a tag name, it runs four searches
        /// (model number, part number, description, tag) and stops on the tag result.
        /// </summary>
        private async Task Search()
        {
            AssetTemplate = null;
            var isSearchingByPriority = false;
            var assetTemplateResult = new IAssetTemplate[0];

            do
            {
                SearchCriteria<AssetTemplate> searchCriteria = SearchCriteria<AssetTemplate>.CreateNew();
                isSearchingByPriority = await BuildSearchCriteria(isSearchingByPriority, searchCriteria);
                assetTemplateResult = await _assetTemplateDomainService.Search(_currentUser.TenantId, searchCriteria, true, false);
            }
            while (isSearchingByPriority && assetTemplateResult.Length == 0);

            // Still being in priority mode means a pass matched before the manufacturer step ended
            // the chain. The flags are reset to SearchByAny, so the next search starts again from
            // model number.
            if (isSearchingByPriority)
            {
                isSearchingByPriority = false;
                SearchByAny = true;
                SearchByDescription = false;
                SearchByManufacturer = false;
                SearchByModelNumber = false;
                SearchByTag = false;
                SearchByPartNumber = false;
                SearchByTag = false;
            }

            // Results are shown first. Images are filled in by a task that is started but not
            // awaited, so Search can complete while image bytes are still loading.
            AssetTemplates = new ObservableCollection<IAssetTemplate>(assetTemplateResult);
            Task.Run(() => LoadAssetTemplateImages());
        }
        #endregion
    }
}

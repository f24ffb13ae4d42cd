/*
 * Drives a modal that picks one asset template and applies it to the assets in Assets, which a
 * caller must assign before applying. The user narrows the choice through manufacturer, tags,
 * model number and part number. While isClearing is true, setting one of these resets the ones
 * after it, and choosing a part number fetches its template asynchronously. Once a template is
 * set, the apply command asks for confirmation, sends the template Id and the asset Ids to the
 * asset domain service, raises MassActionCompleted, resets the filters and navigates back. Cancel
 * resets and navigates back without calling the service.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using IAssetTemplate = PribeVio.TESSALink.Model.AssetTemplates.IAssetTemplate;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public class ApplyAssetTemplateViewModel : ViewModel, IApplyAssetTemplateViewModel
    {
        #region Private Fields

        private readonly IAlertService _alertService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;

        private ObservableCollection<IAssetProjection> _assets;
        private ObservableCollection<IAssetTemplate> _assetTemplates;
        private bool _canApplyAssetTemplate;
        private bool _isCompleted;
        private ObservableCollection<IdNameValueObject> _modelNumbers;
        private ObservableCollection<IdNameValueObject> _partNumbers;
        private IAssetTemplate _selectedAssetTemplate;
        private IdNameValueObject _selectedManufacturer;
        private IdNameValueObject _selectedModelNumber;
        private IdNameValueObject _selectedPartNumber;
        private TenantIdNameValueObject[] _selectedTags;
        private ObservableCollection<TenantIdNameValueObject> _tags;
        /// <summary>
        /// When true, each filter setter resets the filters that depend on it: manufacturer clears
        /// tags, tags clear model number, model number clears part number, and part number clears
        /// the template. After apply or cancel, Clear runs with it false, so the four setters only
        /// store null and SelectedAssetTemplate keeps its value.
        /// </summary>
        private bool isClearing = true;

        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// Starts with an empty delegate so it can be invoked without a null check when nobody has
        /// subscribed. It is raised after a template was applied, before the filters are reset.
        /// </summary>
        public event Action MassActionCompleted = delegate { };

        #endregion Public Events

        #region Public Constructors

        public ApplyAssetTemplateViewModel(
            ICurrentUser currentUser,
            IAlertService alertService,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            INavigationService navigationService,
            ILoadingService loadingService,
            ITranslationService translationService)
            : base(currentUser)
        {
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            CancelCommand = new RelayCommand(OnCancel);
            // Enabled only while CanApplyAssetTemplate is true, which the SelectedAssetTemplate
            // setter keeps in step.
            ApplyAssetTemplateCommand = new RelayCommand(OnApplyAssetTemplateCommand, () => CanApplyAssetTemplate);
            ClearManufacturerCommand = new RelayCommand(OnClearManufacturer);
            ClearCategoryDetailCommand = new RelayCommand(OnClearTags);
            ClearModelNumberCommand = new RelayCommand(OnClearModelNumber);
            ClearPartNumberCommand = new RelayCommand(OnClearPartNumber);
            DeleteTagCommand = new RelayCommand<TenantIdNameValueObject>(OnDeleteTag);

            // Runs after the commands are created because, with isClearing true, it sets
            // SelectedAssetTemplate to null, and that setter calls
            // ApplyAssetTemplateCommand.RaiseCanExecuteChanged. It also leaves the modal starting
            // with CanApplyAssetTemplate false.
            SelectedPartNumber = null;
        }

        #endregion Public Constructors

        #region Public Properties

        public RelayCommand ApplyAssetTemplateCommand { get; protected set; }

        public ObservableCollection<IAssetProjection> Assets { get => _assets; set => SetProperty(ref _assets, value); }

        public ObservableCollection<IAssetTemplate> AssetTemplates { get => _assetTemplates; set => SetProperty(ref _assetTemplates, value); }

        public bool CanApplyAssetTemplate
        {
            get { return _canApplyAssetTemplate; }
            set { SetProperty(ref _canApplyAssetTemplate, value); }
        }

        public RelayCommand CancelCommand { get; protected set; }

        public RelayCommand ClearCategoryDetailCommand { get; protected set; }

        public RelayCommand ClearManufacturerCommand { get; protected set; }

        public RelayCommand ClearModelNumberCommand { get; protected set; }

        public RelayCommand ClearPartNumberCommand { get; protected set; }

        public RelayCommand<TenantIdNameValueObject> DeleteTagCommand { get; set; }

        public bool IsCompleted { get => _isCompleted; set => SetProperty(ref _isCompleted, value); }

        /// <summary>
        /// Manufacturer and tag choices are not loaded here; both lists are read from
        /// MainContentsViewModel on each access.
        /// </summary>
        public ObservableCollection<IdNameValueObject> Manufacturers => MainContentsViewModel.Manufacturers;

        public ObservableCollection<IdNameValueObject> ModelNumbers { get => _modelNumbers; set => SetProperty(ref _modelNumbers, value); }

        public ObservableCollection<IdNameValueObject> PartNumbers { get => _partNumbers; set => SetProperty(ref _partNumbers, value); }

        public IAssetTemplate SelectedAssetTemplate
        {
            get { return _selectedAssetTemplate; }
            set
            {
                SetProperty(ref _selectedAssetTemplate, value);
                // The flag feeds the command's predicate, and RaiseCanExecuteChanged makes bound
                // controls query that predicate again; without it the button would keep its old
                // enabled state.
                CanApplyAssetTemplate = (_selectedAssetTemplate != null);
                ApplyAssetTemplateCommand.RaiseCanExecuteChanged();
            }
        }

        public IdNameValueObject SelectedManufacturer
        {
            get { return _selectedManufacturer; }
            set
            {
                SetProperty(ref _selectedManufacturer, value);
                // Setting a manufacturer, null included, empties tags, model number, part number
                // and template through OnClearTags. The chain reaches OnClearPartNumber more than
                // once, which only stores null again.
                if (isClearing) OnClearTags();
            }
        }

        public IdNameValueObject SelectedModelNumber
        {
            get { return _selectedModelNumber; }
            set
            {
                SetProperty(ref _selectedModelNumber, value);
                if (isClearing) OnClearPartNumber();
            }
        }

        [Required]
        [Display(Name = "Part Number")]
        public IdNameValueObject SelectedPartNumber
        {
            get { return _selectedPartNumber; }
            set
            {
                SetProperty(ref _selectedPartNumber, value);

                if (isClearing) SelectedAssetTemplate = null;

                if (_selectedPartNumber != null)
                {
                    // The template is fetched by the part number's Id without blocking and is set
                    // when the domain service answers; a null part number skips the lookup and
                    // leaves the template as set above.
                    LoadSelectedAssetTemplate(_selectedPartNumber);
                }
            }
        }

        public TenantIdNameValueObject[] SelectedTags
        {
            get { return _selectedTags; }
            set
            {
                SetProperty(ref _selectedTags, value);
                // Replacing the tags array, as OnDeleteTag does, also clears model number, part
                // number and template.
                if (isClearing) OnClearModelNumber();
            }
        }

        public ObservableCollection<TenantIdNameValueObject> Tags => MainContentsViewModel.Tags;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Builds criteria for the first page of at most 50 templates, adding a condition only for
        /// each filter that is given. For example, manufacturerId "M1", no tags, an empty
        /// modelNumber and partNumber "AB" yield two conditions: manufacturerId equal to "M1" and
        /// partNumber starting with "AB". The search runs for the current tenant through the proxy
        /// chosen by the session's connected-services setting.
        /// </summary>
        public async Task<IAssetTemplate[]> GetAssetTemplates(string manufacturerId, string[] tagIds, string modelNumber, string partNumber)
        {
            var searchCriteria = new SearchCriteria<Model.AssetTemplates.AssetTemplate>()
            {
                PageSize = 50,
                PageNumber = 1
            };

            if (!string.IsNullOrEmpty(manufacturerId))
            {
                searchCriteria.AddItem("manufacturerId", SearchCriteriaOperation.Equal, manufacturerId);
            }

            if (tagIds != null && tagIds.Any())
            {
                // A non-empty tag list requires the template's tag ids to contain the given ids
                // and not to be null.
                searchCriteria.AddItem("tagIds", SearchCriteriaOperation.Contains, tagIds);
                searchCriteria.AddItem("tagIds", SearchCriteriaOperation.IsNotNull, null);
            }

            if (!string.IsNullOrEmpty(modelNumber))
            {
                searchCriteria.AddItem("modelNumber", SearchCriteriaOperation.StartsWith, modelNumber);
            }

            if (!string.IsNullOrEmpty(partNumber))
            {
                searchCriteria.AddItem("partNumber", SearchCriteriaOperation.StartsWith, partNumber);
            }

            return await _domainServiceProxy.GetServiceProxy<IAssetTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).Search(CurrentUser.TenantId, searchCriteria);
        }

        /// <summary>
        /// Callers cannot await this async void override. The loading popup covers the cascading
        /// Clear, and IsCompleted is reset each time the modal loads.
        /// </summary>
        public async override void Load()
        {
            await _loadingService.ShowLoadingPopup();
            Clear();
            IsCompleted = false;
            await _loadingService.HideLoadingPopup();
        }

        public async Task LoadAssetTemplates()
        {
            var criteria = SearchCriteria<AssetTemplate>
                .CreateNew(SearchCriteriaItem<AssetTemplate>.CreateNew("partNumber", SearchCriteriaOperation.IsNotNull));

            // Every template with a part number is fetched in one search. Each result is cast to
            // AssetTemplate, so an element of another type throws InvalidCastException. The
            // results are sorted by PartNumber, and the collection is replaced rather than filled,
            // so the property change notifies bindings.
            AssetTemplates = new ObservableCollection<IAssetTemplate>((await _domainServiceProxy.GetServiceProxy<IAssetTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).Search(CurrentUser.TenantId, criteria)).Cast<AssetTemplate>().OrderBy(x => x.PartNumber).ToArray());
        }

        public async void OnApplyAssetTemplateCommand()
        {
            // Checked again because the method is public and can be called without passing through
            // the command's predicate.
            if (CanApplyAssetTemplate)
            {
                var confirmAssetTemplateAssociationToAssets = await _alertService.ShowYesNoQuestion(_translationService.Translate("AreyousureyouwanttoapplythisAssetTemplatetoallassetsfromMyListThisoperationwillreplaceallassetsdata"));
                if (confirmAssetTemplateAssociationToAssets)
                {
                    try
                    {
                        await _loadingService.ShowLoadingPopup();

                        // The selected template must be the concrete AssetTemplate and every asset
                        // a DomainEntity for their Ids to be read. A null Assets or a failed cast
                        // throws here and ends in the catch block.
                        await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).ApplyTemplate(CurrentUser.TenantId, ((AssetTemplate)SelectedAssetTemplate).Id, Assets.Select(x => ((DomainEntity)x).Id).ToArray());

                        MassActionCompleted();

                        // With cascading off, the filters are nulled without re-running the
                        // dependent clears.
                        isClearing = false;
                        Clear();
                        isClearing = true;

                        await _loadingService.HideLoadingPopup();
                        await _alertService.ShowSuccess(_translationService.Translate("AssetTemplateappliedsuccessfullytoallAssetsfroMyList"));

                        await _navigationService.GoBack();
                    }
                    catch (Exception ex)
                    {
                        // A failure anywhere in the try, including the success alert or
                        // navigation, hides the popup and goes to the exception handler. A failed
                        // apply skips the clearing and navigation, so the selections stay in
                        // place.
                        await _loadingService.HideLoadingPopup();
                        await _exceptionHandlerService.HandleError(ex);
                    }
                }
            }
        }

        public async void OnCancel()
        {
            // Same reset as after a successful apply, but no service call and no
            // MassActionCompleted.
            isClearing = false;
            Clear();
            isClearing = true;
            await _navigationService.GoBack();
        }

        public void OnClearManufacturer()
        {
            // Clearing the part number first also nulls the template; with isClearing true the
            // manufacturer setter then clears tags and model number too.
            OnClearPartNumber();
            SelectedManufacturer = null;
        }

        public void OnClearModelNumber()
        {
            // Part number is cleared before the model number, so the template is reset even when
            // isClearing is false.
            OnClearPartNumber();
            SelectedModelNumber = null;
        }

        public void OnClearPartNumber()
        {
            SelectedPartNumber = null;
        }

        public void OnClearTags()
        {
            // Clears from the bottom up, so the dependent values are gone before the tags change.
            OnClearModelNumber();
            SelectedTags = null;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Nulls the filters from the top down. With isClearing true, the first assignment already
        /// cascades through the rest and resets the template, and the later ones only store null
        /// again.
        /// </summary>
        private void Clear()
        {
            SelectedManufacturer = null;
            SelectedTags = null;
            SelectedModelNumber = null;
            SelectedPartNumber = null;
        }

        private async void LoadSelectedAssetTemplate(IdNameValueObject partNumber)
        {
            try
            {
                var template = await _domainServiceProxy.GetServiceProxy<IAssetTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId, partNumber.Id);
                // The template is applied only if the same part number object is still selected. A
                // late answer for a part number the user has since changed or cleared is dropped.
                if (ReferenceEquals(partNumber, _selectedPartNumber)) SelectedAssetTemplate = template;
            }
            catch (Exception ex)
            {
                // Failures cannot reach the caller of this async void method, so they are passed
                // to the exception handler here.
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private void OnDeleteTag(TenantIdNameValueObject tag)
        {
            if (SelectedTags != null && SelectedTags.Any() && SelectedTags.Contains(tag))
            {
                var selectedTags = SelectedTags.ToList();
                selectedTags.Remove(tag);
                // Contains and Remove compare elements with Equals, and Remove drops only the
                // first match. Assigning a new array rather than changing the old one runs the
                // setter, which notifies bindings and, with isClearing true, clears model number,
                // part number and template.
                SelectedTags = selectedTags.ToArray();
            }
        }

        #endregion Private Methods
    }
}

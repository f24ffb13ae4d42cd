using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    /// <summary>
    /// Asset fill form view model.
    /// </summary>
    public class FillFormViewModel : ViewModel, IFillFormViewModel
    {
        #region events

        /// <summary>
        /// Represents the method that will handle an event which indicates that the mass action vas completed.
        /// </summary>
        public event Action MassActionCompleted = () => { };

        /// <summary>
        /// Represents the method that will handle an event that a fill form was clicked so navigate to it.
        /// </summary>
        public event Action<string, IEnumerable<string>> NavigateToMassFillForm = (e, n) => { };

        #endregion events

        #region private fields

        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;

        private IAlertService _alertService;
        private bool _canExecuteMassActionFillForm;
        private bool _canFillForm;
        private ObservableCollection<IAssetProjection> _data;
        private bool _formSelected;
        private ObservableCollection<IdNameValueObject> _formTemplates;
        private FormTemplate[] _fullFormTemplates;
        private bool _isBusy;
        private bool _isCompletable;
        private bool _isCompleted;
        private bool _isPassFail;
        private IdNameValueObject _selectedFormTemplate;

        #endregion private fields

        #region constructor

        /// <summary>
        /// Initializes a new instance of <see cref="FillFormViewModel"/> class.
        /// </summary>
        /// <param name="currentUser">Instance of <see cref="ICurrentUser"/>.</param>
        /// <param name="alertService">Instance of <see cref="IAlertService"/>.</param>
        /// <param name="currentSessionService">Instance of <see cref="ICurrentSessionService"/>.</param>
        /// <param name="domainServiceProxy">Instance of <see cref="IDomainServiceProxy"/>.</param>
        /// <param name="exceptionHandlerService">Instance of <see cref="IExceptionHandlerService"/>.</param>
        /// <param name="loadingService">Instance of <see cref="ILoadingService"/>.</param>
        /// <param name="navigationService">Instance of <see cref="INavigationService"/>.</param>
        /// <param name="translationService">Instance of <see cref="ITranslationService"/>.</param>
        public FillFormViewModel(
            ICurrentUser currentUser,
            IAlertService alertService,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            ILoadingService loadingService,
            INavigationService navigationService,
            ITranslationService translationService)
            : base(currentUser)
        {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));

            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));

            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));

            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));

            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            CancelCommand = new RelayCommand(OnCancel);

            FormTemplateSelectedCommand = new RelayCommand(OnFormTemplateSelected);

            ClearFormTemplateCommand = new RelayCommand(OnClearFormTemplate);

            CompleteCommand = new RelayCommand(OnComplete);

            FailCommand = new RelayCommand(OnFail);

            PassCommand = new RelayCommand(OnPass);

            FillFormCommand = new RelayCommand(OnFillForm);

            SelectedFormTemplate = null;

            CanExecuteMassActionFillForm = false;
        }

        #endregion constructor

        #region public properties

        /// <summary>
        /// Gets or sets the command to cancel.
        /// </summary>
        public RelayCommand CancelCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether these mass actions is available to execute.
        /// </summary>
        public bool CanExecuteMassActionFillForm
        {
            get => _canExecuteMassActionFillForm;
            set => SetProperty(ref _canExecuteMassActionFillForm, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fill button can be clickable.
        /// </summary>
        public bool CanFillForm
        {
            get => _canFillForm;
            set => SetProperty(ref _canFillForm, value);
        }

        /// <summary>
        /// Gets or sets the command to clear form templates.
        /// </summary>
        public RelayCommand ClearFormTemplateCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to complete assets.
        /// </summary>
        public RelayCommand CompleteCommand { get; set; }

        /// <summary>
        /// Gets or sets the series of data.
        /// </summary>
        public ObservableCollection<IAssetProjection> Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        /// <summary>
        /// Gets or sets the command to fail assets.
        /// </summary>
        public RelayCommand FailCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to fill the form.
        /// </summary>
        public RelayCommand FillFormCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a form was selected.
        /// </summary>
        public bool FormSelected
        {
            get => _formSelected;
            set => SetProperty(ref _formSelected, value);
        }

        /// <summary>
        /// Gets or sets the available form templates.
        /// </summary>
        public ObservableCollection<IdNameValueObject> FormTemplates
        {
            get => _formTemplates;
            set => SetProperty(ref _formTemplates, value);
        }

        /// <summary>
        /// Gets or sets the command to selecte a form template.
        /// </summary>
        public RelayCommand FormTemplateSelectedCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a validation or saved process is running.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the is completable option.
        /// </summary>
        public bool IsCompletable
        {
            get => _isCompletable;
            set => SetProperty(ref _isCompletable, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the is complete option.
        /// </summary>
        public bool IsCompleted
        {
            get => _isCompleted;
            set => SetProperty(ref _isCompleted, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the is pass fail option.
        /// </summary>
        public bool IsPassFail
        {
            get => _isPassFail;
            set => SetProperty(ref _isPassFail, value);
        }

        /// <summary>
        /// Gets or sets the command to pass assets.
        /// </summary>
        public RelayCommand PassCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to save the form based on the status.
        /// </summary>
        public RelayCommand SaveCommand { get; set; }

        /// <summary>
        /// Gets or sets the selected form template.
        /// </summary>
        [Required]
        [Display(Name = "Form Template")]
        public IdNameValueObject SelectedFormTemplate
        {
            get => _selectedFormTemplate;
            set
            {
                // The flags below are recomputed even when SetProperty sees the same value, so
                // assigning null always resets CanFillForm, IsPassFail and IsCompletable to false.
                SetProperty(ref _selectedFormTemplate, value);

                if (_selectedFormTemplate != null)
                {
                    // Only reached once Load has filled _fullFormTemplates; before that a non-null
                    // value throws here, and an id not in that list leaves formTemplates null and
                    // throws on the next read.
                    var formTemplates = _fullFormTemplates.FirstOrDefault(n => n.Id == _selectedFormTemplate.Id);

                    // Set to true here without waiting for validation; OnFormTemplateSelected
                    // later narrows it to the result of ValidateMassActionFillForm.
                    CanFillForm = true;

                    IsPassFail = formTemplates.IsPassFail;

                    IsCompletable = !formTemplates.IsPassFail;
                }
                else
                {
                    CanFillForm = false;

                    IsPassFail = false;

                    IsCompletable = false;
                }

                FormSelected = SelectedFormTemplate != null;
            }
        }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Loads the data and available form templates.
        /// </summary>
        public async Task Load()
        {
            try
            {
                await _loadingService.ShowLoadingPopup();

                IsBusy = true;

                // Clear runs before the templates are fetched, so the old selection is dropped
                // while _fullFormTemplates may still hold the previous load.
                Clear();

                IsCompleted = false;

                SelectedFormTemplate = null;

                var formTemplates = await _domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(_currentSessionService.GetUseConnectedServices())
                    .GetAll(CurrentUser.TenantId, false);

                // The cast throws if the service returns anything but a FormTemplate array; the
                // catch below then reports it and the template list stays as it was.
                _fullFormTemplates = (FormTemplate[])formTemplates;

                // Assigned through the FormTemplates property so a property change is raised.
                FormTemplates = new ObservableCollection<IdNameValueObject>(_fullFormTemplates
                    .Select(x => IdNameValueObject.CreateNew(x.Id, x.Name))
                    .OrderBy(x => x.Name).ToArray());
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                IsBusy = false;

                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Happens when the clear form templates button has been invoked.
        /// </summary>
        public void OnClearFormTemplate()
        {
            SelectedFormTemplate = null;
        }

        /// <summary>
        /// Cleans up the properties and retrun the view model to the original state.
        /// </summary>
        public void Unload()
        {
            Clear();
        }

        /// <summary>
        /// Validates if these mass action can be performed on the selected assets.
        /// </summary>
        public async Task ValidateMassActionFillForm()
        {
            // With no form chosen the action is treated as allowed; the service check only runs
            // once a form id exists.
            if (SelectedFormTemplate != null && !string.IsNullOrEmpty(SelectedFormTemplate.Id))
            {
                try
                {
                    // Data must be set before a form is chosen, since a null Data throws here and
                    // is reported as an error.
                    var validation = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                       .ValidateMassActionFillForm(CurrentUser.TenantId, SelectedFormTemplate.Id, Data.Select(x => x.Id).ToArray());

                    CanExecuteMassActionFillForm = validation;
                }
                catch (Exception exception)
                {
                    // On failure CanExecuteMassActionFillForm keeps its previous value, which
                    // Clear leaves true.
                    await _exceptionHandlerService.HandleError(exception);
                }
            }
            else
            {
                CanExecuteMassActionFillForm = true;
            }
        }

        #endregion public methods

        #region private methods

        private void Clear()
        {
            SelectedFormTemplate = null;

            CanExecuteMassActionFillForm = true;
        }

        private async Task<bool> ConfirmChanges(FormStatus status)
        {
            // The translated text must contain placeholders {0} for the form name and {1} for the
            // status, or string.Format either drops them or throws.
            return await _alertService.ShowYesNoQuestion(string.Format(
                _translationService.Translate("YouAreAboutToChangeTheFormStatusToForTheSelectedAssetsAreYouSureYouWantToContinue"),
                  SelectedFormTemplate.Name, status));
        }

        private void OnCancel()
        {
            Clear();

            _navigationService.GoBack();
        }

        private async void OnComplete()
        {
            await _loadingService.ShowLoadingPopup();

            // SaveForm returns false both when the user declines and when saving fails, so both
            // paths only hide the popup and stay on this page.
            if (!await SaveForm(FormStatus.Completed))
            {
                await _loadingService.HideLoadingPopup();

                return;
            }

            // Raised before the success alert so listeners refresh while the popup is still
            // showing.
            MassActionCompleted();

            await _loadingService.HideLoadingPopup();

            await _alertService.ShowSuccess(_translationService.Translate("Assetsupdatedsuccessfully"));

            Clear();

            await _navigationService.GoBack();
        }

        private async void OnFail()
        {
            await _loadingService.ShowLoadingPopup();

            var result = await SaveForm(FormStatus.Fail);

            if (!result)
            {
                await _loadingService.HideLoadingPopup();

                return;
            }

            MassActionCompleted();

            // The scrap question is asked only after the failed status is saved; declining keeps
            // the assets failed without scrapping them.
            result = await _alertService.ShowYesNoQuestion(_translationService.Translate("AssetsUpdatedSuccessfullyDoYouWantToScrapSelectedAssets"));

            await _loadingService.HideLoadingPopup();

            if (result)
            {
                await _loadingService.ShowLoadingPopup();

                try
                {
                    await ScrapAssets();
                }
                catch (Exception ex)
                {
                    await _exceptionHandlerService.HandleError(ex);
                }
            }

            // Reached on both answers, so the popup is hidden once more even when it was already
            // hidden above.
            await _loadingService.HideLoadingPopup();

            Clear();

            await _navigationService.GoBack();
        }

        private async void OnFillForm()
        {
            // Ids are passed as a lazy query over Data, so a receiver that enumerates later sees
            // Data as it is then.
            NavigateToMassFillForm(SelectedFormTemplate?.Id, Data?.Select(x => x.Id));

            await _navigationService.GoBack();
        }

        private async void OnFormTemplateSelected()
        {
            await _loadingService.ShowLoadingPopup();

            IFormTemplate formTemplate = null;

            if (SelectedFormTemplate != null)
            {
                // Matches templates owned by the current tenant or shared ones with no tenant; any
                // other match leaves both flags false.
                formTemplate = _fullFormTemplates.FirstOrDefault(n => (n.TenantId == CurrentUser.TenantId || n.TenantId == null) && n.Id == SelectedFormTemplate.Id);
            }

            IsPassFail = formTemplate != null && formTemplate.IsPassFail;

            IsCompletable = formTemplate != null && !formTemplate.IsPassFail;

            await ValidateMassActionFillForm();

            // Read after validation has finished, so the fill button is enabled only when the
            // service has accepted this form for the selected assets.
            CanFillForm = SelectedFormTemplate != null && CanExecuteMassActionFillForm;

            await _loadingService.HideLoadingPopup();
        }

        private async void OnPass()
        {
            await _loadingService.ShowLoadingPopup();

            if (!await SaveForm(FormStatus.Pass))
            {
                await _loadingService.HideLoadingPopup();

                return;
            }

            MassActionCompleted();

            await _loadingService.HideLoadingPopup();

            await _alertService.ShowSuccess(_translationService.Translate("Assetsupdatedsuccessfully"));

            Clear();

            await _navigationService.GoBack();
        }

        private async Task OnSave(FormStatus status)
        {
            try
            {
                await _loadingService.ShowLoadingPopup();

                IsBusy = true;

                await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices())
                        .FillForms(CurrentUser.TenantId, status, SelectedFormTemplate.Id, Data.Select(x => ((AssetProjection)x).Id).ToArray(), false);

                // Set only after FillForms returns, so an exception leaves it false and SaveForm
                // reports failure.
                IsCompleted = true;

                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                IsBusy = false;

                await _loadingService.HideLoadingPopup();
            }
        }

        private async Task<bool> SaveForm(FormStatus status)
        {
            if (await ConfirmChanges(status))
            {
                await OnSave(status);
            }

            // IsCompleted is reset only by Load, so after one successful save a declined
            // confirmation in this session still returns true.
            return IsCompleted;
        }

        private async Task ScrapAssets()
        {
            if (Data == null || !Data.Any())
            {
                return;
            }

            foreach (AssetProjection asset in Data)
            {
                // Each asset is fetched fresh before updating, so only the status changes and the
                // other fields stay as the server has them; one call per asset, in order.
                var upToDateAsset = (Asset)await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId, asset.Id, false);

                upToDateAsset.CurrentStatus = AssetStatusType.Scrapped;

                // A failure partway leaves the earlier assets scrapped and the rest not; OnFail
                // reports the exception.
                await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).Update(asset.TenantId, asset.Id, upToDateAsset, false);
            }
        }

        #endregion private methods
    }
}

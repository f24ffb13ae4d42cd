/*
 * Runs a mass action that writes one customer PO and one order number onto every form of a chosen
 * form template attached to the assets in Assets. Load resets the inputs and fills FormTemplates
 * from the form template domain service, sorted by name. Picking a template turns CanSave on.
 * SaveCommand asks for confirmation, fetches the matching forms into Data, updates them one by
 * one, shows a success alert, records an instrumentation event and navigates back. Failures in
 * Load or save hide the loading popup and are passed to the exception handler service.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.Forms
{
    public class ChangeOrderAndPoNumberViewModel : ViewModel, IChangeOrderAndPoNumberViewModel
    {
        #region Constructor

        public ChangeOrderAndPoNumberViewModel(
            ICurrentUser currentUser,
            IAlertService alertService,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            INavigationService navigationService,
            ILoadingService loadingService,
            IInstrumentation instrumentation,
            ITranslationService translationService) : base(currentUser)
        {
            // Each missing dependency throws a TESSALinkException that carries the parameter name.
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _instrumentation = instrumentation ?? throw new TESSALinkException(nameof(instrumentation));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            CancelCommand = new RelayCommand(OnCancel);
            SaveCommand = new RelayCommand(OnSave);
            ClearFormTemplateCommand = new RelayCommand(OnClearFormTemplate);
            // Going through the setter also sets CanSave to false, so saving starts disabled.
            SelectedFormTemplate = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The ids of these assets choose which forms OnSave fetches. When Assets is null, OnSave
        /// skips the fetch and works on whatever Data already holds.
        /// </summary>
        public ObservableCollection<IAssetProjection> Assets
        {
            get => _assets;
            set => SetProperty(ref _assets, value);
        }

        public RelayCommand CancelCommand { get; set; }
        
        /// <summary>
        /// Kept in step by the SelectedFormTemplate setter: true only while a template is selected.
        /// </summary>
        public bool CanSave
        {
            get => _canSave;
            set => SetProperty(ref _canSave, value);
        }

        public RelayCommand ClearFormTemplateCommand { get; protected set; }
        
        public string CustPO
        {
            get => _custPo;
            set => SetProperty(ref _custPo, value);
        }

        /// <summary>
        /// A plain auto-property with no change notification. OnSave replaces it with the fetched
        /// forms and later reads its Count for instrumentation.
        /// </summary>
        public ObservableCollection<Form> Data { get; set; }
        
        public ObservableCollection<IdNameValueObject> FormTemplates
        {
            get => _formTemplates;
            set => SetProperty(ref _formTemplates, value);
        }

        /// <summary>
        /// Reset to false by Load and set to true only after every form update in OnSave has
        /// finished without an exception.
        /// </summary>
        public bool IsCompleted
        {
            get => _isCompleted;
            set => SetProperty(ref _isCompleted, value);
        }
        
        public string OrderNumber
        {
            get => _orderNumber;
            set => SetProperty(ref _orderNumber, value);
        }

        /// <summary>
        /// Starts with an empty handler, so invoking it needs no null check.
        /// </summary>
        public event Action MassActionCompleted = () => { };

        public RelayCommand SaveCommand { get; set; }
        
        /// <summary>
        /// The Required attribute marks the template as mandatory for validation, and the Display
        /// name is the label used in validation output.
        /// </summary>
        [Required, Display(Name = "Form Template")]
        public IdNameValueObject SelectedFormTemplate
        {
            get => _selectedFormTemplate;
            set
            {
                SetProperty(ref _selectedFormTemplate, value);
                // Recomputed on every assignment, including null, so clearing the template also
                // disables saving.
                CanSave = _selectedFormTemplate != null;
            }
        }
        
        #endregion
        #region Public Methods

        public async Task Load()
        {
            try
            {
                await _loadingService.ShowLoadingPopup();
                // Clear sets both text fields to empty strings, but the next two lines overwrite
                // them, so after Load both are null rather than empty.
                Clear();
                CustPO = null;
                OrderNumber = null;
                IsCompleted = false;

                // The session's GetUseConnectedServices result is passed to the proxy factory to
                // pick the service implementation.
                var formTemplateDs = _domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(_currentSessionService.GetUseConnectedServices());
                var filteredFormTemplates = await formTemplateDs.GetAll(CurrentUser.TenantId, false);
                // Assigns through the FormTemplates property so a property change is raised;
                // the list is sorted by name for display.
                FormTemplates = new ObservableCollection<IdNameValueObject>(filteredFormTemplates
                                                                    .Select(x => IdNameValueObject.CreateNew(x.Id, x.Name))
                                                                    .OrderBy(x => x.Name)
                                                                    .ToArray());
                // Hidden here on success and again in the catch block, so the popup is closed on
                // both paths.
                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        public void OnClearFormTemplate()
        {
            SelectedFormTemplate = null;
        }

        #endregion

        #region Private Methods

        private void Clear()
        {
            SelectedFormTemplate = null;
            OrderNumber = string.Empty;
            CustPO = string.Empty;
        }

        /// <summary>
        /// Sends one event with the tenant id as a property and two metrics whose names are
        /// prefixed by the event name. The duration is measured from processStart to now and
        /// rounded to two decimals; for example, 3.456 seconds is reported as 3.46.
        /// </summary>
        private void InstrumentFormTrackEvent(string eventName, string tenantId, int formCount, DateTime processStart)
        {
            var properties = new Dictionary<string, string>
            {
                { "Tenant Id", tenantId }
            };

            var metrics = new Dictionary<string, double>
            {
                { eventName + " - Form Count", formCount },
                { eventName + " - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) }
            };

            _instrumentation.TrackEvent(eventName, properties, metrics);
        }

        private void OnCancel()
        {
            Clear();
            _navigationService.GoBack();
        }

        /// <summary>
        /// Declared async void because it is a command handler. Everything after the confirmation
        /// runs inside the try, so exceptions reach the exception handler instead of escaping.
        /// </summary>
        private async void OnSave()
        {
            // Answering no returns before the loading popup appears or any form is touched.
            if (!await _alertService.ShowYesNoQuestion(_translationService.Translate("AreyousurethatyouwanttoChangetheOrderandPONumberstoallassetsfromMyList"))) return;
            
            try
            {
                // Captured before the popup opens, so the reported duration covers the fetch,
                // every update and the success alert.
                var processStart = DateTime.UtcNow;
                await _loadingService.ShowLoadingPopup();

                if (Assets != null)
                {
                    var formDs = _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices());
                    // Fetches the forms that belong to any of the given asset ids and to the
                    // selected template, within the current tenant.
                    var filteredForms = await formDs.GetByAssetAndFormTemplateIds(CurrentUser.TenantId, Assets.Select(x => x.Id).ToArray(), SelectedFormTemplate.Id);

                    // The result is cast to Form[]. Any other runtime type throws an
                    // InvalidCastException, which ends in the catch block.
                    Data = new ObservableCollection<Form>((Form[])filteredForms);
                }

                // Updates run one after another. If one fails, the forms already updated stay
                // changed, the rest are skipped, and IsCompleted stays false.
                foreach (var form in Data)
                {
                    form.CustPO = CustPO;
                    form.Order = OrderNumber;
                    // Every updated form is stamped with the current user's name as its modifier.
                    form.ModifiedBy = CurrentUser.Name;

                    var formDs = _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices());
                    await formDs.Update(CurrentUser.TenantId, form.Id, form);
                }

                IsCompleted = true;

                await _loadingService.HideLoadingPopup();
                await _alertService.ShowSuccess(_translationService.Translate("OrderandPONumbersupdatedsuccessfully"));
                // Runs after the success alert. It clears the template, so CanSave becomes false
                // before navigating back.
                Clear();

                // Data.Count is the number of forms fetched and updated in this save.
                InstrumentFormTrackEvent("Form - Mass Action - Update Customer PO and Order Number", CurrentUser.TenantId, Data.Count, processStart);
                await _navigationService.GoBack();
            }
            catch (Exception ex)
            {
                // The popup may already be hidden if the failure came after the success path
                // closed it; hiding again is the only cleanup done here.
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        #endregion

        #region Private Fields

        private readonly IAlertService _alertService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IInstrumentation _instrumentation;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        private ObservableCollection<IAssetProjection> _assets;
        private bool _canSave;
        private string _custPo;
        private ObservableCollection<IdNameValueObject> _formTemplates;
        private bool _isCompleted;
        private string _orderNumber;
        private IdNameValueObject _selectedFormTemplate;

        #endregion
    }
}

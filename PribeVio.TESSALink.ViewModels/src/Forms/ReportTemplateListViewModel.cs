/*
 * Lets the user pick a report template from the tenant's current theme. Load fetches the theme,
 * fills ReportTemplates and preselects the template marked as default. ConfirmCommand is enabled
 * only while a template is selected. Confirming raises OnReportTemplateSelected, resets the
 * selection to the default and navigates back. Cancelling navigates back first and then raises
 * OnCancelAction.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.ViewModels.Forms
{
    public class ReportTemplateListViewModel : ViewModel, IReportTemplateListViewModel
    {
        #region Constructor

        public ReportTemplateListViewModel(ICurrentUser currentUser,
                                            ICurrentSessionService currentSessionService,
                                            IDomainServiceProxy domainServiceProxy,
                                            INavigationService navigationService) : base(currentUser)
        {
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            // The can-execute check reads CanConfirm, which the SelectedReportTemplate setter
            // keeps current.
            ConfirmCommand = new RelayCommand(OnConfirm, () => CanConfirm);
            CancelCommand = new RelayCommand(OnCancel);
        }

        #endregion

        #region Properties

        public RelayCommand CancelCommand { get; set; }

        public bool CanConfirm
        {
            get => _canConfirm;
            set
            {
                SetProperty(ref _canConfirm, value);
                // Without this call, command-bound controls would not re-query whether confirming
                // is allowed after the selection changes.
                ConfirmCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand ConfirmCommand { get; set; }
        
        public ObservableCollection<ReportTemplate> ReportTemplates
        {
            get => _reportTemplates;
            set => SetProperty(ref _reportTemplates, value);
        }
        public ReportTemplate SelectedReportTemplate
        {
            get => _selectedReportTemplate;
            set
            {
                SetProperty(ref _selectedReportTemplate, value);
                // A null selection, such as when no template is marked as default, disables
                // confirming.
                CanConfirm = (value != null);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Both events start with empty handlers, so they can be invoked without subscribers.
        /// </summary>
        public event Action<ReportTemplate> OnReportTemplateSelected = e => { };
        public event Action OnCancelAction = () => { };

        #endregion

        #region Public Methods

        public override async void Load()
        {
            var themeDs = _domainServiceProxy.GetServiceProxy<IThemeDomainService>(_currentSessionService.GetUseConnectedServices());
            var currentTheme = await themeDs.GetCurrent(CurrentUser.TenantId);

            // The list is rebuilt from the theme when it is null or already has items. An existing
            // but empty collection is kept as is.
            if (ReportTemplates == null || ReportTemplates.Any())
            {
                ReportTemplates = new ObservableCollection<ReportTemplate>(currentTheme.ReportTemplate);
            }

            // Picks the first template marked as default, or null when there is none, which also
            // sets CanConfirm.
            SelectedReportTemplate = ReportTemplates.FirstOrDefault(x => x.DefaultTemplate);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Navigation happens before OnCancelAction is raised, the reverse of OnSign-style
        /// ordering, so subscribers run after the page has been left.
        /// </summary>
        private async void OnCancel()
        {
            await _navigationService.GoBack();
            OnCancelAction.Invoke();
        }

        private async void OnConfirm()
        {
            // Guards direct calls, since the command's can-execute check already requires a
            // selection.
            if (SelectedReportTemplate == null) return;

            OnReportTemplateSelected(SelectedReportTemplate);

            // Resetting to the default after notifying means the next time the list is shown, it
            // starts from the default template rather than the last choice.
            SelectedReportTemplate = ReportTemplates.FirstOrDefault(x => x.DefaultTemplate);

            await _navigationService.GoBack();
        }

        #endregion

        #region private Fields

        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly INavigationService _navigationService;

        private bool _canConfirm;
        private ObservableCollection<ReportTemplate> _reportTemplates;
        private ReportTemplate _selectedReportTemplate;

        #endregion
    }
}

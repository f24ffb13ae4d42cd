namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.ViewModels.Services;
    using PribeVio.TESSALink.ViewModels.Services.Translations;

    #endregion

    /// <summary>Represents the view model for the Unscheduled Forms screen of the TESSALink system.</summary>
    /// <seealso cref="PribeVio.Ignite.ViewModels.ViewModel" />
    /// <seealso cref="PribeVio.TESSALink.ViewModels.Assets.Modals.IUnscheduledFormsViewModel" />
    public class UnscheduledFormsViewModel : ViewModel, IUnscheduledFormsViewModel
    {
        #region Fields

        /// <summary>The alert service.</summary>
        private readonly IAlertService _alertService;
        /// <summary>The current session service.</summary>
        private readonly ICurrentSessionService _currentSessionService;
        /// <summary>The domain service proxy.</summary>
        private readonly IDomainServiceProxy _domainServiceProxy;
        /// <summary>The exception handler service.</summary>
        private readonly IExceptionHandlerService _exceptionHandlerService;
        /// <summary>
        /// Not null once the constructor returns; the constructor throws when no loading service is
        /// given.
        /// </summary>
        private readonly ILoadingService _loadingService;
        /// <summary>The navigation service.</summary>
        private readonly INavigationService _navigationService;
        /// <summary>The translation service.</summary>
        private readonly ITranslationService _translationService;
        /// <summary>The template.</summary>
        private Template _template;
        /// <summary>The templates.</summary>
        private ObservableCollection<Template>? _templates;
        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="UnscheduledFormsViewModel" /> class.</summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="alertService">The alert service.</param>
        /// <param name="currentSessionService">The current session service.</param>
        /// <param name="exceptionHandlerService">The exception handler service.</param>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="translationService">The translation service.</param>
        /// <exception cref="TESSALinkException">
        ///     alertService
        ///     or
        ///     exceptionHandlerService
        ///     or
        ///     navigationService
        ///     or
        ///     translationService
        /// </exception>
        public UnscheduledFormsViewModel(ICurrentUser currentUser,
                                         IAlertService alertService,
                                         ICurrentSessionService currentSessionService,
                                         IDomainServiceProxy domainServiceProxy,
                                         IExceptionHandlerService exceptionHandlerService,
                                         INavigationService navigationService,
                                         ILoadingService loadingService,
                                         ITranslationService translationService) : base(currentUser)
        {
            // Each dependency is checked up front, so a missing service fails at construction
            // instead of when a template is chosen.
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _exceptionHandlerService = exceptionHandlerService ??
                                       throw new TESSALinkException(nameof(exceptionHandlerService));

            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            // The command has no CanExecute guard; a missing template is handled inside the
            // handler with an error alert instead.
            NewFormWithTemplateCommand = new RelayCommand(NewFormWithTemplate);
        }
        #endregion

        #region Public Events

        /// <summary>Occurs when [template selected].</summary>
        public event Action<Template> TemplateSelected = x => { };

        #endregion

        #region  Public Properties

        /// <summary>Gets or sets the new form with template command.</summary>
        /// <value>The new form with template command.</value>
        public RelayCommand NewFormWithTemplateCommand { get; set; }

        /// <summary>Gets or sets the template.</summary>
        /// <value>The template.</value>
        public Template Template
        {
            get => _template;
            set => SetProperty(ref _template, value);
        }

        /// <summary>Gets or sets the templates.</summary>
        /// <value>The templates.</value>
        public ObservableCollection<Template>? Templates
        {
            get => _templates;
            set => SetProperty(ref _templates, value);
        }

        /// <summary>The new form with template.</summary>
        private async void NewFormWithTemplate()
        {
            try
            {
                // Without a template the screen stays open and shows an error, so the user can
                // pick one and try again.
                if (Template == null)
                {
                    await _alertService.ShowError(_translationService.Translate("PleaseSelectAnAdHocForm"));
                    return;
                }

                // Subscribers get the template before navigation back, so it is handed over while
                // this screen is still active.
                TemplateSelected.Invoke(Template);
                await _navigationService.GoBack();
            }
            catch (Exception ex)
            {
                // The method is async void, so a failure is handled here; otherwise it could not
                // be caught by the caller.
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        #endregion
    }
}

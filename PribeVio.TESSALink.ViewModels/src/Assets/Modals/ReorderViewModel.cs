namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Threading.Tasks;
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.ReorderContacts;
    using PribeVio.TESSALink.Model.Reorders;
    using PribeVio.TESSALink.ViewModels.Services;
    using PribeVio.TESSALink.ViewModels.Services.Translations;

    #endregion

    /// <summary>Represents the view model for the Asset Reorder screen of the TESSALink system.</summary>
    /// <seealso cref="PribeVio.Ignite.ViewModels.ViewModel" />
    /// <seealso cref="PribeVio.TESSALink.ViewModels.Assets.Modals.IReorderViewModel" />
    public class ReorderViewModel : ViewModel, IReorderViewModel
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
        /// <summary>The can reorder.</summary>
        private bool _canReorder;
        /// <summary>The data.</summary>
        private ObservableCollection<IAssetProjection> _data;
        /// <summary>The include attributes.</summary>
        private bool _includeAttributes;
        /// <summary>The notes.</summary>
        private string? _notes;
        /// <summary>The order number.</summary>
        private string _orderNumber;
        /// <summary>The quantity.</summary>
        private int _quantity;
        /// <summary>The reorder contact.</summary>
        private ReorderContact? _reorderContact;
        /// <summary>The reorder contacts.</summary>
        private ObservableCollection<ReorderContact>? _reorderContacts;
        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="ReorderViewModel" /> class.</summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="alertService">The alert service.</param>
        /// <param name="currentSessionService">The current session service</param>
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
        public ReorderViewModel(ICurrentUser currentUser,
                                IAlertService alertService,
                                ICurrentSessionService currentSessionService,
                                IDomainServiceProxy domainServiceProxy,
                                IExceptionHandlerService exceptionHandlerService,
                                INavigationService navigationService,
                                ILoadingService loadingService,
                                ITranslationService translationService)
            : base(currentUser)
        {
            // Each dependency is checked before any command is built, so a missing service stops
            // construction instead of failing later inside a command handler.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _exceptionHandlerService = exceptionHandlerService ??
                                       throw new TESSALinkException(nameof(exceptionHandlerService));

            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService =
                currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            // The commands must be created before any property setter that calls
            // ReorderCommand.RaiseCanExecuteChanged runs, or that call would dereference a null
            // command.
            CancelCommand = new RelayCommand(OnCancel);
            ReorderCommand = new RelayCommand(OnReorder, () => CanReorder);
            ClearReorderContactCommand = new RelayCommand(OnClearReorderContact);
            // Routing through the setter runs ValidateParameters once, and it returns false here
            // because Data is still null, so the reorder button starts disabled.
            ReorderContact = null;
        }

        #endregion

        #region Public Events

        /// <summary>Occurs when [mass action completed].</summary>
        public event Action MassActionCompleted = () => { };

        #endregion

        #region  Public Properties

        /// <summary>Gets or sets the cancel command.</summary>
        /// <value>The cancel command.</value>
        public RelayCommand CancelCommand { get; set; }

        /// <summary>Gets or sets a value indicating whether this instance can reorder.</summary>
        /// <value><c>true</c> if this instance can reorder; otherwise, <c>false</c>.</value>
        public bool CanReorder
        {
            // Never set from the view; OrderNumber, Quantity and ReorderContact recompute it,
            // which keeps the command's CanExecute in step with the input.
            get => _canReorder;
            set => SetProperty(ref _canReorder, value);
        }

        /// <summary>Gets or sets the clear reorder contact command.</summary>
        /// <value>The clear reorder contact command.</value>
        public RelayCommand ClearReorderContactCommand { get; set; }

        /// <summary>Gets or sets the data.</summary>
        /// <value>The data.</value>
        public ObservableCollection<IAssetProjection> Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        /// <summary>Gets or sets a value indicating whether [include attributes].</summary>
        /// <value><c>true</c> if [include attributes]; otherwise, <c>false</c>.</value>
        public bool IncludeAttributes
        {
            get => _includeAttributes;
            set => SetProperty(ref _includeAttributes, value);
        }

        /// <summary>Gets or sets the notes.</summary>
        /// <value>The notes.</value>
        public string? Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        /// <summary>Gets or sets the order number.</summary>
        /// <value>The order number.</value>
        [Required]
        [Display(Name = "Order Number")]
        public string OrderNumber
        {
            // Validation below treats null and empty the same, so Clear resetting this to an empty
            // string disables the command.
            get => _orderNumber;
            set
            {
                SetProperty(ref _orderNumber, value);
                // Setting Data does not recompute this flag, so a reorder stays disabled until one
                // of the validated fields changes after Data is assigned.
                CanReorder = ValidateParameters();
                ReorderCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>Gets or sets the quantity.</summary>
        /// <value>The quantity.</value>
        [Required]
        [Range(1, 9999)]
        [Display(Name = "Quantity")]
        public int Quantity
        {
            get => _quantity;
            set
            {
                // Values from 1 to 9999 satisfy the Range attribute, but ValidateParameters only
                // tests for above 0, so a value such as 10000 still enables the command.
                SetProperty(ref _quantity, value);
                CanReorder = ValidateParameters();
                ReorderCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>Gets or sets the reorder command.</summary>
        /// <value>The reorder command.</value>
        public RelayCommand ReorderCommand { get; set; }

        /// <summary>Gets or sets the reorder contact.</summary>
        /// <value>The reorder contact.</value>
        [Required]
        [Display(Name = "Reorder Contact")]
        public ReorderContact? ReorderContact
        {
            get => _reorderContact;
            set
            {
                // Clearing the contact to null disables the command, because a contact is required
                // for the reorder.
                SetProperty(ref _reorderContact, value);
                CanReorder = ValidateParameters();
                ReorderCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>Gets or sets the reorder contacts.</summary>
        /// <value>The reorder contacts.</value>
        public ObservableCollection<ReorderContact>? ReorderContacts
        {
            get => _reorderContacts;
            set => SetProperty(ref _reorderContacts, value);
        }

        /// <summary>Gets the data.</summary>
        /// <returns></returns>
        public async Task GetData()
        {
            // Resets the entry fields before loading so that input from an earlier visit does not
            // carry over into this one.
            Clear();

            try
            {
                SearchCriteria<ReorderContact> searchCriteria = SearchCriteria<ReorderContact>.CreateNew();
                // Contacts are requested page by page, 15 at a time, until a short page is
                // returned.
                searchCriteria.PageNumber = 1;
                searchCriteria.PageSize = 15;

                List<IReorderContact> allContacts = new List<IReorderContact>();
                IReorderContact[] reorderContacts;
                do
                {
                    reorderContacts =
                        await _domainServiceProxy.GetServiceProxy<IReorderContactDomainService>
                                                     (_currentSessionService.GetUseConnectedServices())
                                                 .Search(CurrentUser.TenantId, searchCriteria, false);
                    allContacts.AddRange(reorderContacts);
                    searchCriteria.PageNumber++;
                }
                while (reorderContacts.Length > 0 && reorderContacts.Length == searchCriteria.PageSize);

                // The cast assumes every returned IReorderContact is a ReorderContact; anything
                // else throws and ends up in the catch below, leaving the previous list in place.
                ReorderContacts =
                    new ObservableCollection<ReorderContact>(allContacts.Cast<ReorderContact>().ToArray());
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>Loads this instance.</summary>
        public async void Load() { await GetData(); }

        /// <summary>Called when [cancel].</summary>
        public async void OnCancel()
        {
            // Clearing before going back leaves the view model empty if the same instance is shown
            // again.
            Clear();
            await _navigationService.GoBack();
        }

        /// <summary>Called when [reorder].</summary>
        public async void OnReorder()
        {
            // The reorder is saved only after the user answers yes; a no leaves the fields
            // untouched and does nothing.
            if (await _alertService.ShowYesNoQuestion(
                    _translationService.Translate("AreyousureyouwanttosavethisreorderrequestItwontbeprocesseduntildatafromthisdeviceissynchronizedbacktotheserver")))
            {
                try
                {
                    await _loadingService.ShowLoadingPopup();
                    // The reorder entity is keyed to the first selected asset, while every
                    // selected Id is passed to CreateNew below. It is reached only through the
                    // enabled command, which requires Data to be non-empty and a contact to be
                    // set.
                    Reorder newEntity = Reorder.CreateNew(CurrentUser.TenantId, ((DomainEntity)Data.First()).Id, ReorderContact.Id,
                                                     IncludeAttributes, Notes, OrderNumber, Quantity,
                                                     ReorderSentReceivedType.Sent,
                                                     ReorderStatusType.Unread, null, _currentSessionService.GetUseConnectedServices());
                    await _domainServiceProxy.GetServiceProxy<IReorderDomainService>
                                                 (_currentSessionService.GetUseConnectedServices())
                                             .CreateNew(CurrentUser.TenantId,
                                                        Data.Select(x => ((DomainEntity)x).Id).ToArray(), newEntity);

                    // Listeners are told before the success alert, so they can refresh while the
                    // message is still showing.
                    MassActionCompleted.Invoke();
                    await _loadingService.HideLoadingPopup();
                    await _alertService.ShowSuccess(_translationService.Translate("Reordersavedsuccessfully"));
                    Clear();
                    await _navigationService.GoBack();
                }
                catch (Exception ex)
                {
                    // The popup is hidden on failure too, so an error does not leave the loading
                    // overlay stuck on screen.
                    await _loadingService.HideLoadingPopup();
                    await _exceptionHandlerService.HandleError(ex);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>Clears the fields.</summary>
        private void Clear()
        {
            // Each assignment goes through a setter that revalidates, so the command ends up
            // disabled after a clear.
            OrderNumber = string.Empty;
            Quantity = 0;
            ReorderContact = null;
            IncludeAttributes = false;
            Notes = string.Empty;
        }

        /// <summary>Called when [clear reorder contact].</summary>
        private void OnClearReorderContact() { ReorderContact = null; }

        /// <summary>Validates the parameters.</summary>
        /// <returns></returns>
        private bool ValidateParameters()
        {
            // Every rule must hold: at least one asset, a non-empty order number, a positive
            // quantity and a chosen contact.
            return Data != null && Data.Count > 0 && !string.IsNullOrEmpty(OrderNumber) && Quantity > 0 &&
                   ReorderContact != null;
        }
        #endregion
    }
}

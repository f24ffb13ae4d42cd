/*
 * Edits a list of attachments in a modal. Load fetches the tenant's form attachment labels. The
 * add and delete commands hand the current array to the attachment service and take back the array
 * it returns, and download opens one attachment. The returned array replaces SelectedAttachments
 * on each change, so the caller sees the latest list. TenantId, set before Load and before the
 * commands run, decides which tenant's labels and files are used.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.ViewModels.Controls.AttachmentSelection
{
    /// <summary>
    /// Modal that edits a list of attachments for the tenant in TenantId: add (camera, gallery or
    /// file), delete, open, and a label per attachment chosen from the tenant's form attachment
    /// labels. The caller reads SelectedAttachments when the modal closes.
    /// </summary>
    public class AttachmentSelectionViewModel : ViewModel, IAttachmentSelectionViewModel
    {
        private readonly IAttachmentService _attachmentService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly INavigationService _navigationService;
        private ObservableCollection<IdNameValueObject> _attachmentLabels;
        /// <summary>
        /// Starts empty, and the setter turns null into an empty array, so SelectedAttachments is
        /// never null.
        /// </summary>
        private Attachment[] _selectedAttachments = new Attachment[0];
        private string _tenantId;

        public AttachmentSelectionViewModel(ICurrentUser currentUser, IAttachmentService attachmentService, ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy, IExceptionHandlerService exceptionHandlerService, INavigationService navigationService) : base(currentUser)
        {
            // Every dependency is required; a null one throws TESSALinkException carrying its
            // name.
            _attachmentService = attachmentService ?? throw new TESSALinkException(nameof(attachmentService));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

            AddAttachmentCommand = new RelayCommand(OnAddAttachment);
            DeleteAttachmentCommand = new RelayCommand<Attachment>(OnDeleteAttachment);
            DoneCommand = new RelayCommand(OnDone);
            DownloadAttachmentCommand = new RelayCommand<Attachment>(OnDownloadAttachment);
        }

        public RelayCommand AddAttachmentCommand { get; set; }

        public ObservableCollection<IdNameValueObject> AttachmentLabels
        {
            get => _attachmentLabels;
            set => SetProperty(ref _attachmentLabels, value);
        }

        public RelayCommand<Attachment> DeleteAttachmentCommand { get; set; }

        public RelayCommand DoneCommand { get; set; }

        public RelayCommand<Attachment> DownloadAttachmentCommand { get; set; }

        public Attachment[] SelectedAttachments
        {
            get => _selectedAttachments;
            set => SetProperty(ref _selectedAttachments, value ?? new Attachment[0]);
        }

        public string TenantId
        {
            get => _tenantId;
            set => SetProperty(ref _tenantId, value);
        }

        /// <summary>
        /// Loads the labels the tenant offers for form attachments, ordered by name.
        /// </summary>
        public override async void Load()
        {
            // Load is async void, so every failure is caught here and handed to the exception
            // handler instead of escaping to the caller.
            try
            {
                // Falls back to the signed-in user's tenant when TenantId is null.
                var attachmentLabels = await _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(_currentSessionService.GetUseConnectedServices()).GetByForForm(TenantId ?? CurrentUser.TenantId, true);

                // A null result gives an empty list. Labels are sorted by name after projection,
                // so Seal, Damage becomes Damage, Seal.
                AttachmentLabels = new ObservableCollection<IdNameValueObject>((attachmentLabels ?? new Model.AttachmentLabels.IAttachmentLabel[0])
                    .Select(x => IdNameValueObject.CreateNew(x.Id, x.Name))
                    .OrderBy(x => x.Name)
                    .ToArray());
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private async void OnAddAttachment()
        {
            // The tenant is set on the service on every call, so the service uses this modal's
            // tenant whatever it held before.
            _attachmentService.TenantId = TenantId;
            // The service receives the current array and returns the complete new one, which
            // replaces the old array.
            SelectedAttachments = await _attachmentService.AddAttachment(SelectedAttachments);
        }

        private async void OnDeleteAttachment(Attachment attachment)
        {
            // Delete also returns a new array, which replaces the current one.
            SelectedAttachments = await _attachmentService.DeleteAttachment(SelectedAttachments, attachment);
        }

        private async void OnDone()
        {
            // Done only navigates back; nothing is stored here.
            await _navigationService.GoBack();
        }

        private async void OnDownloadAttachment(Attachment attachment)
        {
            try
            {
                // Set again before the download, for the same reason as in OnAddAttachment.
                _attachmentService.TenantId = TenantId;
                await _attachmentService.DownloadAttachment(attachment);
            }
            catch (Exception ex)
            {
                // Failures are reported rather than thrown, because this runs as async void from a
                // command.
                await _exceptionHandlerService.HandleError(ex);
            }
        }
    }
}

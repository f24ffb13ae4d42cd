using System;
using System.Collections;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.ViewModels.Controls.AttachmentPopup
{
    /// <summary>
    /// Popup that lists and edits the attachments of one entity (e.g. a form field): Data is the
    /// entity, read through its Attachments property; every change is handed back through
    /// UpdateAttachmentList, and SelectedAttachments holds the current list.
    /// </summary>
    public class AttachmentPopupViewModel : ViewModel, IAttachmentPopupViewModel
    {
        private readonly IAttachmentService _attachmentService;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly INavigationService _navigationService;
        private object _data;
        private Attachment[] _selectedAttachments = new Attachment[0];
        private string _tenantId;

        /// <summary>
        /// Raised with the entity and its new attachment list after an attachment is added or deleted.
        /// </summary>
        public event Action<object, Attachment[]> UpdateAttachmentList = (entity, attachments) => { };

        public AttachmentPopupViewModel(ICurrentUser currentUser, IAttachmentService attachmentService, IExceptionHandlerService exceptionHandlerService, INavigationService navigationService) : base(currentUser)
        {
            _attachmentService = attachmentService ?? throw new TESSALinkException(nameof(attachmentService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

            AddAttachmentCommand = new RelayCommand(OnAddAttachment);
            CloseCommand = new RelayCommand(OnClose);
            DeleteAttachmentCommand = new RelayCommand<Attachment>(OnDeleteAttachment);
            DownloadAttachmentCommand = new RelayCommand<Attachment>(OnDownloadAttachment);
        }

        public RelayCommand AddAttachmentCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }

        public object Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        public RelayCommand<Attachment> DeleteAttachmentCommand { get; set; }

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
        /// Reads the attachments of Data (a missing or empty Attachments property gives an empty list).
        /// </summary>
        public override void Load()
        {
            var attachments = Data?.GetType().GetProperty("Attachments")?.GetValue(Data) as IEnumerable;
            SelectedAttachments = attachments?.OfType<Attachment>().ToArray();
        }

        private async void OnAddAttachment()
        {
            _attachmentService.TenantId = TenantId;
            var attachments = await _attachmentService.AddAttachment(SelectedAttachments);

            // The service returns the same array when the user cancels or nothing was picked.
            if (!ReferenceEquals(attachments, SelectedAttachments))
            {
                SelectedAttachments = attachments;
                UpdateAttachmentList(Data, SelectedAttachments);
            }
        }

        private async void OnClose()
        {
            await _navigationService.GoBack();
        }

        private async void OnDeleteAttachment(Attachment attachment)
        {
            if (attachment == null)
                return;

            SelectedAttachments = await _attachmentService.DeleteAttachment(SelectedAttachments, attachment);
            UpdateAttachmentList(Data, SelectedAttachments);
        }

        private async void OnDownloadAttachment(Attachment attachment)
        {
            try
            {
                _attachmentService.TenantId = TenantId;
                await _attachmentService.DownloadAttachment(attachment);
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }
    }
}

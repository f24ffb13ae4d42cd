/*
 * Collects attachments from a file dialog, camera capture or photo picker, uploads each one as
 * soon as it is added, and then applies the whole list to the assets in Assets in a single mass
 * action. AddAttachment appends an Attachment record, publishes its bytes through the file domain
 * service, and removes the record again if publishing throws. The Attachments setter and
 * OnDeleteAttachment keep CanApplyAttachments current, and that flag gates
 * ApplyAttachmentsCommand. After a successful apply, MassActionCompleted fires, the list is
 * cleared and navigation goes back.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.Shared;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public class ApplyAttachmentsViewModel : ViewModel, IApplyAttachmentsViewModel
    {
        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IImageEditorService _imageEditorService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly IPhotoCaptureService _photoCaptureService;
        private readonly ITranslationService _translationService;

        private ObservableCollection<IAssetProjection> _assets;
        private ObservableCollection<IdNameValueObject> _attachmentLabels;
        private ObservableCollection<Attachment> _attachments;
        private bool _canApplyAttachments;

        /// <summary>
        /// Starts as an empty lambda, so invoking it with no subscribers does not throw a null
        /// reference.
        /// </summary>
        public event Action MassActionCompleted = () => { };

        public RelayCommand AddAttachmentCommand { get; set; }

        public RelayCommand ApplyAttachmentsCommand { get; set; }

        public ObservableCollection<IAssetProjection> Assets
        {
            get { return _assets; }
            set { SetProperty(ref _assets, value); }
        }

        public ObservableCollection<IdNameValueObject> AttachmentLabels
        {
            get { return _attachmentLabels; }
            set { SetProperty(ref _attachmentLabels, value); }
        }

        public ObservableCollection<Attachment> Attachments
        {
            get { return _attachments; }
            // Replacing the collection recalculates CanApplyAttachments, so a null or empty list
            // disables applying; in-place changes to the collection do not run this setter.
            set
            {
                SetProperty(ref _attachments, value);
                CanApplyAttachments = _attachments != null && _attachments.Any();
            }
        }

        public bool CanApplyAttachments
        {
            get { return _canApplyAttachments; }
            // Raising CanExecuteChanged makes bound controls re-query ApplyAttachmentsCommand,
            // whose can-execute delegate reads this flag.
            set
            {
                SetProperty(ref _canApplyAttachments, value);
                ApplyAttachmentsCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand CancelCommand { get; set; }

        public RelayCommand CaptureAttachmentImageCommand { get; set; }

        public RelayCommand<Attachment> DeleteAttachmentCommand { get; set; }

        public RelayCommand<Attachment> DownloadAttachmentCommand { get; set; }

        public bool IsCompleted { get; set; }

        public RelayCommand PickAttachmentImageCommand { get; set; }

        public ApplyAttachmentsViewModel(
                ICurrentUser currentUser,
                IApplicationManager applicationManager,
                IAlertService alertService,
                ICurrentSessionService currentSessionService,
                IDomainServiceProxy domainServiceProxy,
                IExceptionHandlerService exceptionHandlerService,
                INavigationService navigationService,
                ILoadingService loadingService,
                IPhotoCaptureService photoCaptureService,
                ITranslationService translationService,
                IImageEditorService imageEditorService
            ) : base(currentUser)
        {
            // Each dependency is required; a null argument throws TESSALinkException carrying the
            // parameter name.
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _photoCaptureService = photoCaptureService ?? throw new TESSALinkException(nameof(photoCaptureService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _imageEditorService = imageEditorService ?? throw new TESSALinkException(nameof(imageEditorService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            CancelCommand = new RelayCommand(OnCancel);
            ApplyAttachmentsCommand = new RelayCommand(() => OnApplyAttachmentsCommand(), () => CanApplyAttachments);
            DeleteAttachmentCommand = new RelayCommand<Attachment>(attachment => OnDeleteAttachment(attachment));
            DownloadAttachmentCommand = new RelayCommand<Attachment>(attachment => OnDownloadAttachment(attachment));
            AddAttachmentCommand = new RelayCommand(() => OnAddAttachment());
            CaptureAttachmentImageCommand = new RelayCommand(() => OnCaptureAttachmentImage());
            PickAttachmentImageCommand = new RelayCommand(() => OnPickAttachmentImage());
            // Must run after ApplyAttachmentsCommand is created, because this setter sets
            // CanApplyAttachments, which calls RaiseCanExecuteChanged on that command.
            Attachments = new ObservableCollection<Attachment>();
        }

        /// <summary>
        /// Declared async void, so callers cannot await the upload; the attachment is already in
        /// the list before publishing finishes. For example, "C:\docs\report.pdf" becomes Name
        /// "report.pdf" and an InternalName of a new GUID followed by ".pdf".
        /// </summary>
        public async void AddAttachment(string fileName, byte[] file, bool useFileNameAsInternalName = false)
        {
            fileName = Path.GetFileName(fileName);

            Attachment attachment = GenerateAttachment(fileName, useFileNameAsInternalName);

            // Copies into a new list and then assigns a new collection, so the Attachments setter
            // runs and CanApplyAttachments is recalculated; a null collection starts from an empty
            // list.
            var attachments = Attachments != null
                ? Attachments.ToList()
                : new System.Collections.Generic.List<Attachment>();

            attachments.Add(attachment);

            Attachments = new ObservableCollection<Attachment>(attachments);

            try
            {
                // The file is stored under the attachment's InternalName, which is the key that
                // OnDownloadAttachment later uses to open it.
                await _domainServiceProxy
                    .GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).PublishFile(this.CurrentUser.TenantId, attachment.InternalName, file);
            }
            catch (Exception e)
            {
                // Removes the record whose upload failed before the error is reported, so the list
                // does not keep an attachment without published content.
                OnDeleteAttachment(attachment);
                await _exceptionHandlerService.HandleError(e);
            }
        }

        public async Task Load()
        {
            // A non-empty list means attachments are already in progress, so the method returns
            // without touching them and without reloading labels.
            if (Attachments != null && Attachments.Count > 0)
            {
                return;
            }

            // Assigning null disables applying; AddAttachment still works afterwards because it
            // treats a null collection as empty.
            Attachments = null;

            var attachmentLabels = await _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(_currentSessionService.GetUseConnectedServices()).GetByForAsset(CurrentUser.TenantId, true);

            // Each label is cast to DomainEntity to read its Id, which is paired with the label's
            // Name.
            AttachmentLabels = new ObservableCollection<IdNameValueObject>
            (
                attachmentLabels.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)).ToArray()
            );
        }

        /// <summary>
        /// Goes through the setter, so CanApplyAttachments becomes false and the next Load reloads
        /// labels instead of returning early.
        /// </summary>
        private void Clear()
        {
            Attachments = new ObservableCollection<Attachment>();
        }

        /// <summary>
        /// The InternalName is either the given file name or a new GUID plus the original
        /// extension, for example "photo.JPG" becomes "&lt;guid&gt;.JPG". The content type is
        /// looked up from the extension, and EffectiveDate is the current UTC time.
        /// </summary>
        private Attachment GenerateAttachment(string fileName, bool useFileNameAsInternalName = false)
        {
            var result = new Attachment
            {
                EffectiveDate = DateTime.UtcNow,
                InternalName = useFileNameAsInternalName ? fileName : Guid.NewGuid().ToString() + Path.GetExtension(fileName),
                Name = Path.GetFileName(fileName),
                ContentType = MimeType.GetMimeType(Path.GetExtension(fileName))
            };
            return result;
        }

        private void OnAddAttachment()
        {
            // The filter uses file dialog syntax: each description is followed by its
            // semicolon-separated patterns, and pairs are joined by "|".
            var filter = "Images (*.jpeg;*.jpg;*.png;*.bmp)|*.jpeg;*.jpg;*.png;*.bmp" +
                        "|Word Documents (*.doc;*.docx)|*.doc;*.docx" +
                        "|Excel Worksheets (*.xls;*.xlsx)|*.xls;*.xlsx" +
                        "|All Files (*.*)|*.*";

            var file = _applicationManager.OpenFileDialog(filter);
            // A null result adds nothing. Paths are reduced to a file name inside AddAttachment.
            if (file != null)
            {
                AddAttachment(file.FileName, file.FileArray);
            }
        }

        private async void OnApplyAttachmentsCommand()
        {
            // Checked again because the command's can-execute state is only advisory to callers
            // that invoke it directly.
            if (CanApplyAttachments)
            {
                // Declining the confirmation leaves everything unchanged.
                var confirmed = await _alertService.ShowYesNoQuestion(_translationService.Translate("YouareabouttoaddattachmentsfortheselectedassetsAreyousureyouwanttocontinue"));
                if (confirmed)
                {
                    try
                    {
                        await _loadingService.ShowLoadingPopup();

                        // One call sends every attachment together with the Id of every asset in
                        // Assets; each asset is cast to AssetProjection to read its Id.
                        await _domainServiceProxy
                            .GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                            .ApplyAttachments(
                                CurrentUser.TenantId,
                                Attachments.ToArray(),
                                this.Assets.Select(x => ((AssetProjection)x).Id).ToArray()
                            );

                        // Subscribers are notified before the loading popup is hidden and before
                        // the success message is shown.
                        this.MassActionCompleted();

                        await _loadingService.HideLoadingPopup();
                        await _alertService.ShowSuccess(_translationService.Translate("Assetsupdatedsuccessfully"));
                        // Clearing before going back means the next Load starts fresh instead of
                        // returning early with the old list.
                        Clear();
                        await _navigationService.GoBack();
                    }
                    catch (Exception e)
                    {
                        // Hides the loading popup and navigates back before reporting the error.
                        await _loadingService.HideLoadingPopup();
                        // Navigation goes back on failure as well, so the modal is closed before
                        // the error handler runs.
                        await _navigationService.GoBack();
                        await _exceptionHandlerService.HandleError(e);
                    }
                }
            }
        }

        private void OnCancel()
        {
            // Discards the collected attachments so a reopened modal reloads; the GoBack task is
            // not awaited.
            Clear();
            _navigationService.GoBack();
        }

        private async void OnCaptureAttachmentImage()
        {
            // The random ".png" name is passed to the capture service. Because
            // useFileNameAsInternalName is true, the same name then serves as both the stored
            // InternalName and the display Name.
            var fileName = $"{Guid.NewGuid().ToString()}.png";
            byte[] result = await _photoCaptureService.CaptureAndAnnotate(fileName, CurrentUser, _imageEditorService, _currentSessionService);

            // A null or zero-length capture adds nothing.
            if (result != null && result.Length > 0)
            {
                AddAttachment(fileName, result, useFileNameAsInternalName: true);
            }
        }

        private void OnDeleteAttachment(Attachment attachment)
        {
            Attachments.Remove(attachment);
            // Removing in place does not run the Attachments setter, so the flag is recalculated
            // here.
            CanApplyAttachments = Attachments.Any();
        }

        private async void OnDownloadAttachment(Attachment attachment)
        {
            // Files are addressed by InternalName, so an attachment without one has nothing to
            // open.
            if (string.IsNullOrEmpty(attachment.InternalName))
            {
                return;
            }

            await _applicationManager.OpenFile(CurrentUser.TenantId, attachment.InternalName, attachment.Name);
        }

        private async void OnPickAttachmentImage()
        {
            var fileName = $"{Guid.NewGuid().ToString()}.png";
            // Works like capture, but picks an existing photo; this service call does not receive
            // the session service.
            byte[] result = await _photoCaptureService.PickPhotoAndAnnotate(fileName, CurrentUser, _imageEditorService);

            if (result != null && result.Length > 0)
            {
                AddAttachment(fileName, result, useFileNameAsInternalName: true);
            }
        }
    }
}

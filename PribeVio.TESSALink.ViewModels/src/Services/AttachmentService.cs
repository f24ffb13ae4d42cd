/*
 * Lets the user attach a camera photo, a photo from the device's library or a file from the file
 * system. It publishes the bytes under the tenant in TenantId and returns the attachment list with
 * the new item appended. AddAttachment asks for a source through a translated action sheet and
 * gets bytes from the photo capture or file picker service. It then builds the metadata in
 * GenerateAttachment and publishes through a file domain service proxy. DeleteAttachment and
 * DownloadAttachment work on the same Attachment records by their InternalName. Errors in
 * AddAttachment go to the exception handler service instead of back to the caller.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.Shared;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public class AttachmentService : IAttachmentService
    {
        private readonly IApplicationManager _applicationManager;
        private readonly ICurrentUser _currentUser;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IFilePickerService _filePickerService;
        private readonly IImageEditorService _imageEditorService;
        private readonly INotificationService _notificationService;
        private readonly IPhotoCaptureService _photoCaptureService;
        private readonly ITranslationService _translationService;
        /// <summary>
        /// Tenant that published files go to. The constructor does not set it, so callers must
        /// assign TenantId before AddAttachment. DownloadAttachment falls back to it when an
        /// attachment has no tenant of its own.
        /// </summary>
        private string _tenantId;
        
        public AttachmentService(ICurrentUser currentUser, ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy, IExceptionHandlerService exceptionHandlerService, IImageEditorService imageEditorService, IPhotoCaptureService photoCaptureService, IFilePickerService filePickerService, IApplicationManager applicationManager, INotificationService notificationService, ITranslationService translationService)
        {
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _filePickerService = filePickerService ?? throw new TESSALinkException(nameof(filePickerService));
            _imageEditorService = imageEditorService ?? throw new TESSALinkException(nameof(imageEditorService));
            _photoCaptureService = photoCaptureService ?? throw new TESSALinkException(nameof(photoCaptureService));
            _notificationService = notificationService ?? throw new TESSALinkException(nameof(notificationService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
        }

        public string TenantId
        {
            get => _tenantId;
            set => _tenantId = value;
        }

        /// <summary>
        /// Returns the array it was given when the user cancels, picks nothing or an error occurs.
        /// Otherwise it returns a new array with one more element, or a one-element array if the
        /// input was null.
        /// </summary>
        public async Task<Attachment[]> AddAttachment(Attachment[] attachments)
        {
            try
            {
                string action = await _notificationService.ShowActionSheet(_translationService.Translate("AttachmentSource"), _translationService.Translate("Cancel"), null, new string[]
                {
                    _translationService.Translate("Camera"),
                    _translationService.Translate("CameraRoll"),
                    _translationService.Translate("FileSystem")
                });

                string fileName = string.Empty;
                byte[] fileBytes = null;

                // The sheet returns the chosen label, so each branch compares it with the same
                // translated text that was shown; the checks depend on the labels for the current
                // language.
                if (action.Equals(_translationService.Translate("Camera")))
                {
                    fileName = Guid.NewGuid().ToString().ToUpper() + ".PNG"; //using PNG to render with alpha channel
                    fileBytes = await _photoCaptureService.CaptureAndAnnotate(fileName, _currentUser, _imageEditorService, _currentSessionService);
                }
                else if (action.Equals(_translationService.Translate("CameraRoll")))
                {
                    fileName = Guid.NewGuid().ToString().ToUpper() + ".PNG"; //using PNG to render with alpha channel
                    fileBytes = await _photoCaptureService.PickPhotoAndAnnotate(fileName, _currentUser, _imageEditorService);
                }
                else if (action.Equals(_translationService.Translate("FileSystem")))
                {
                    // If the picker returns null, name and bytes stay null, the check below skips
                    // publishing, and the input array comes back unchanged.
                    FilePickerResult filePickerResult = await _filePickerService.PickFile(FilePickerType.Any);
                    fileName = filePickerResult?.FileName;
                    fileBytes = filePickerResult?.FileBytes;
                }
                else if (action.Equals(_translationService.Translate("Cancel")))
                {
                    return attachments;
                }
                else
                {
                    // Any other label lands here. The catch below passes the exception to
                    // HandleError, which shows this message because it is a
                    // TESSALinkNotFoundException.
                    throw new TESSALinkNotFoundException("Attachment type not supported.");
                }

                // An empty file or a missing name is treated like cancelling: nothing is published
                // and the array is returned as it was.
                if (fileBytes != null && fileBytes.Length > 0 && !string.IsNullOrEmpty(fileName))
                {
                    // A photo keeps its generated name, under which the image editor already wrote it
                    // to "_new"; a picked file gets a generated internal name, so two picked files
                    // with the same name get separate storage keys.
                    Attachment attachment = GenerateAttachment(fileName, !action.Equals(_translationService.Translate("FileSystem")));
                    // The session's connected-services flag is passed to GetServiceProxy to choose
                    // the proxy, which publishes the bytes under TenantId and the attachment's
                    // InternalName.
                    await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).PublishFile(TenantId, attachment.InternalName, fileBytes);
                    // The attachment is added to the returned array after publishing; if
                    // PublishFile throws, the handler runs and the original array is returned
                    // without it.
                    attachments = attachments == null ? new Attachment[] { attachment } : attachments.Concat(new Attachment[] { attachment }).ToArray();
                }
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }

            return attachments;
        }

        /// <summary>
        /// Matches by InternalName rather than by reference, so every entry with that name is
        /// removed, including duplicates. The input array is copied into a list first and left
        /// unchanged. A null attachment returns the same array. When an attachment is given,
        /// attachments must not be null.
        /// </summary>
        public async Task<Attachment[]> DeleteAttachment(Attachment[] attachments, Attachment attachment)
        {
            if (attachment != null)
            {
                var items = attachments.ToList();
                items.RemoveAll(x => x.InternalName == attachment.InternalName);
                attachments = items.ToArray();
            }

            return attachments;
        }

        public async Task DownloadAttachment(Attachment attachment)
        {
            // Only attachments with an InternalName can be opened, and the attachment's own
            // TenantId is used ahead of the service's.
            if (attachment != null && !string.IsNullOrEmpty(attachment.InternalName))
                await _applicationManager.OpenFile(attachment.TenantId ?? TenantId, attachment.InternalName, attachment.Name);
        }

        /// <summary>
        /// Example: a picked "report.pdf" gets InternalName "&lt;new GUID in upper case&gt;.PDF"
        /// and Name "report.pdf", while a photo named "&lt;GUID&gt;.PNG" keeps that string as
        /// InternalName. GetExtension includes the dot and returns an empty string for a name
        /// without one, which leaves a bare GUID. GetFileName drops any directory part.
        /// EffectiveDate is in UTC.
        /// </summary>
        private Attachment GenerateAttachment(string fileName, bool useFileNameAsInternalName = false)
        {
            return new Attachment()
            {
                EffectiveDate = DateTime.UtcNow,
                InternalName = useFileNameAsInternalName ? fileName : Guid.NewGuid().ToString().ToUpper() + System.IO.Path.GetExtension(fileName).ToUpper(), //external storage seems to require extension to be in upper case
                Name = System.IO.Path.GetFileName(fileName),
                ContentType = MimeType.GetMimeType(System.IO.Path.GetExtension(fileName))
            };
        }
    }
}

/*
 * Lets a user attach one set of files to many assets at once. Load takes the asset ids. Each photo
 * taken, photo picked or file picked goes through AddAttachment, which publishes the bytes under a
 * generated internal name and then lists the attachment. Confirm sends the listed attachments and
 * the ids to the asset domain service in one call.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views.MassActions
{
    /// <summary>
    /// Adds the same attachments (a photo taken or picked, or a file) to every chosen asset. Each
    /// file is published under a new internal name when added; Confirm links the attachments to
    /// the assets.
    /// </summary>
    public class AssetListAddAttachmentViewModel : DomainObject, IViewModel
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;

        private ObservableCollection<Attachment> _attachments = new ObservableCollection<Attachment>();
        private string _message;

        public AssetListAddAttachmentViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentSessionService = currentSessionService;
            _currentUser = currentUser;
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(currentSessionService.GetUseConnectedServices(), null);

            CancelCommand = new AsyncCommand(OnCancel);
            ConfirmCommand = new AsyncCommand(OnConfirm);
            PickFileCommand = new AsyncCommand(OnPickFile);
            PickPhotoCommand = new AsyncCommand(OnPickPhoto);
            // Removing only takes the attachment out of the list that Confirm sends.
            RemoveAttachmentCommand = new Xamarin.Forms.Command<Attachment>(n => Attachments.Remove(n));
            TakePhotoCommand = new AsyncCommand(OnTakePhoto);
        }

        public string[] AssetIds { get; set; }

        public ObservableCollection<Attachment> Attachments
        {
            get => _attachments;
            set => SetProperty(ref _attachments, value);
        }

        public IAsyncCommand CancelCommand { get; set; }

        public IAsyncCommand ConfirmCommand { get; set; }

        public bool IsValid => Attachments.Any();

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public IAsyncCommand PickFileCommand { get; set; }

        public IAsyncCommand PickPhotoCommand { get; set; }

        public System.Windows.Input.ICommand RemoveAttachmentCommand { get; set; }

        public IAsyncCommand TakePhotoCommand { get; set; }

        /// <summary>
        /// values[0] is the ids of the chosen assets.
        /// </summary>
        public async Task Load(params object[] values)
        {
            // The callers hand the ids over as the arguments themselves (Navigate(ids)), as to the other mass actions.
            AssetIds = values as string[] ?? values?.OfType<string[]>().FirstOrDefault() ?? new string[0];
            // The list starts empty on each load so that attachments from an earlier visit are not
            // applied to the new assets.
            Attachments = new ObservableCollection<Attachment>();
            // A string[] passed as the params argument arrives as values itself, since string[]
            // converts to object[], so values as string[] finds it. With ids {"a","b"} the count 2
            // stands between the two translated words.
            Message = $"{App.TranslationService.Translate("AddAttachmentTo")} {AssetIds.Length} {App.TranslationService.Translate("Asset")}(s)";
        }

        private async Task AddAttachment(string fileName, byte[] fileBytes)
        {
            // A null or empty byte array adds nothing.
            if (fileBytes == null || fileBytes.Length == 0)
            {
                return;
            }

            // Path.GetExtension gives an empty string for a name without an extension.
            var extension = Path.GetExtension(fileName) ?? string.Empty;
            // Example: "report.pdf" gets an upper-case GUID followed by ".PDF" as its internal
            // name, while Name keeps "report.pdf" without any folder part.
            var attachment = new Attachment
            {
                EffectiveDate = DateTime.UtcNow,
                InternalName = Guid.NewGuid().ToString().ToUpperInvariant() + extension.ToUpperInvariant(),
                Name = Path.GetFileName(fileName),
                TenantId = _currentUser.TenantId
            };

            await _backgroundProcessingService.Run(async () =>
            {
                await _fileDomainService.PublishFile(_currentUser.TenantId, attachment.InternalName, fileBytes);
            }, async () =>
            {
                // The attachment is listed in the follow-up step, not alongside the publish call.
                Attachments.Add(attachment);
            });
        }

        private async Task OnCancel()
        {
            await _backgroundProcessingService.GoBack();
        }

        private async Task OnConfirm()
        {
            if (!Attachments.Any())
            {
                await App.AlertService.ShowMessage("Warning", "Please add at least one attachment.");
                return;
            }

            // With no ids there is nothing to apply to, so it returns without a message.
            if (AssetIds == null || !AssetIds.Any())
            {
                return;
            }

            await _backgroundProcessingService.Run(async () =>
            {
                // One call applies every listed attachment to every chosen asset.
                await _assetDomainService.ApplyAttachments(_currentUser.TenantId, Attachments.ToArray(), AssetIds);
            }, true);
        }

        private async Task OnPickFile()
        {
            var file = await App.FilePickerService.PickFile(FilePickerType.Any);
            if (file != null)
            {
                await AddAttachment(file.FileName, file.FileBytes);
            }
        }

        private async Task OnPickPhoto()
        {
            // The name is a GUID in N format (32 hex digits, no hyphens) plus ".jpg"; it goes to
            // the photo service and then to AddAttachment as the display name and the source of
            // the extension.
            var fileName = $"{Guid.NewGuid():N}.jpg";
            var photo = await App.PhotoCaptureService.PickPhotoAndAnnotate(fileName, _currentUser, App.ServiceProvider.GetService<IImageEditorService>());
            await AddAttachment(fileName, photo);
        }

        private async Task OnTakePhoto()
        {
            var fileName = $"{Guid.NewGuid():N}.jpg";
            // Named the same way as a picked photo; capture also receives the session service.
            var photo = await App.PhotoCaptureService.CaptureAndAnnotate(fileName, _currentUser, App.ServiceProvider.GetService<IImageEditorService>(), _currentSessionService);
            await AddAttachment(fileName, photo);
        }
    }
}

/*
 * Android implementation of the application-level services the shared view models call: work and
 * temp directories, internet detection, closing the app, hiding the soft keyboard, opening files
 * and loading an embedded certificate. Opening an attachment takes two steps. OpenFile(tenantId,
 * internalName, name) first makes sure the file is on the device, downloading and syncing it
 * through the connected file service if needed. It then passes a relative URI built from the
 * tenant folder and internal name to OpenFile(Uri). That overload checks the storage permission,
 * tries several candidate paths under the base directory and hands the first existing one to the
 * preview service.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.ViewModels.Services;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.Shared;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace PribeVio.TESSALink.Mobile.Droid
{
    public class ApplicationManager : IApplicationManager
    {
        private readonly IFilePreviewService _filePreviewService;

        #region Constructor

        public ApplicationManager(IFilePreviewService filePreviewService)
        {
            // A null preview service fails construction right away, so every OpenFile call can use
            // it without checking.
            _filePreviewService = filePreviewService ?? throw new TESSALinkException(nameof(filePreviewService));
        }

        #endregion Constructor

        public string ApplicationBaseDirectory => ApplicationOptions.BaseWorkDirectory;

        public string ApplicationTempDirectory => Path.Combine(this.ApplicationBaseDirectory, "_temp");

        /// <summary>
        /// Only full internet access counts; any other NetworkAccess value, including local-only or
        /// constrained access, gives false.
        /// </summary>
        public bool HasInternet => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public LoginType LoginType { get; set; }

        /// <summary>
        /// FinishAffinity finishes the current activity and every activity below it in the same
        /// task, which closes the app's visible UI.
        /// </summary>
        public void Close() => CrossCurrentActivity.Current.Activity.FinishAffinity();

        public void HideKeyboard()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var inputMethodManager = activity.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;

            if (inputMethodManager != null && activity != null)
            {
                // When no view has focus, the null-conditional passes a null window token.
                inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus?.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                // Clearing focus on the root view stops the previously focused field from staying
                // focused after the keyboard is hidden.
                activity.Window.DecorView.ClearFocus();
            }
        }

        public void LaunchWebBrowser(Uri uri) => Device.OpenUri(uri);

        public async Task OpenFile(Uri uri)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            if (status != PermissionStatus.Granted)
            {
                var newStatus = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });

                // Permission counts as refused if the result is null, does not hold exactly one
                // entry, lacks the storage key or is anything but Granted; the user gets an error
                // and nothing is opened.
                if (newStatus == null || newStatus.Count != 1 || !newStatus.ContainsKey(Permission.Storage) || newStatus[Permission.Storage] != PermissionStatus.Granted)
                {
                    await App.AlertService.ShowError("You must allow permission to use the storage in order to continue.");
                    return;
                }
            }

            string filePath = uri.ToString();
            filePath = filePath.Replace("file://", string.Empty);

            //Absolute path, cached or local images
            if (uri.IsAbsoluteUri && System.IO.File.Exists(filePath))
            {
                // Absolute URIs that already point to an existing file, such as cached or local
                // images, skip the lookup below.
                await _filePreviewService.Preview(new Uri(filePath));
                return;
            }

            //If the path format is different from storage
            //format current directory and file name to match
            string directoryName = Path.GetDirectoryName(filePath);

            // Short folder names are zero-padded to three characters, the same rule GetFolderName
            // applies, e.g. "7/doc.pdf" becomes "007/doc.pdf".
            if (!string.IsNullOrEmpty(directoryName) && directoryName.Length < 3)
            {
                directoryName = directoryName.PadLeft(3, '0');
                filePath = Path.Combine(directoryName, Path.GetFileName(filePath));
            }

            //base directory file
            filePath = Path.Combine(this.ApplicationBaseDirectory, filePath);
            // The original casing of the file name is kept for the later "_new" lookup, because
            // filePath may be replaced by an upper-cased variant first.
            string originalFileName = Path.GetFileName(filePath);

            //Search file in base directory
            if (!System.IO.File.Exists(filePath))
            {
                // Second candidate: the same folder with the file name upper-cased, e.g.
                // ".../007/DOC.PDF".
                filePath = Path.Combine(this.ApplicationBaseDirectory, Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(filePath).ToUpperInvariant()));
            }

            //tenant
            if (!System.IO.File.Exists(filePath))
            {
                //Local attachment
                directoryName = Path.GetDirectoryName(filePath);
                filePath = originalFileName;
                // Third candidate: a "_new" subfolder of the resolved directory, using the
                // original file name, e.g. ".../007/_new/doc.pdf".
                filePath = Path.Combine(Path.Combine(directoryName, "_new"), filePath);

                filePath = Path.Combine(ApplicationOptions.BaseWorkDirectory, filePath);

                if (!System.IO.File.Exists(filePath))
                {
                    // Fourth candidate: the upper-cased name inside "_new".
                    filePath = Path.Combine(this.ApplicationBaseDirectory, Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(filePath).ToUpperInvariant()));
                }

                if (!System.IO.File.Exists(filePath))
                {
                    // If no candidate exists, the method returns without any message to the user.
                    return;
                }
            }

            await _filePreviewService.Preview(new Uri(filePath));
        }

        /// <summary>
        /// Callers give tenantId and internalName; name is used only in the not-found message, so
        /// when it is null the placeholder is filled with an empty string.
        /// </summary>
        public async Task OpenFile(string tenantId, string internalName, string name = null)
        {
            string fileName = Path.Combine(GetFolderName(tenantId), internalName);
            var fileDomainService = App.DomainServiceProxy.GetServiceProxy<IFileDomainService>();

            if (await fileDomainService.Exists(tenantId, internalName))
            {
                // The relative URI, e.g. "007/doc.pdf", is resolved against the base directory by
                // OpenFile(Uri).
                await this.OpenFile(new Uri(fileName, UriKind.Relative));
                return;
            }

            if (App.CurrentSessionService.GetUseConnectedServices())
            {
                // The proxy obtained with true is used only to fetch the remote contents; the sync
                // goes through the default proxy so that OpenFile(Uri) can then find the file
                // locally.
                fileDomainService = App.DomainServiceProxy.GetServiceProxy<IFileDomainService>(true);
                var file = await fileDomainService.GetFileByName(tenantId, internalName);

                // A missing file or one with empty contents falls through to the not-found error.
                if (file != null && file.Contents.Length > 0)
                {
                    await App.DomainServiceProxy.GetServiceProxy<IFileDomainService>().SyncFile(tenantId, internalName, file.Contents);
                    await this.OpenFile(new Uri(fileName, UriKind.Relative));
                    return;
                }
            }

            await App.AlertService.ShowError(string.Format(App.TranslationService.Translate("AttachmentFileWasNotFoundOnYourDevicePleaseCheckIfTheAttachmentLabelIsSetToBeSynchronizedToMobileDevices"), name));
        }

        /// <summary>
        /// Picking files through a dialog is not supported here; every call throws.
        /// </summary>
        public TempAttachment OpenFileDialog(string filter = null) => throw new NotSupportedException();

        /// <summary>
        /// Each read loads the embedded resource again and builds a new certificate instance from
        /// its bytes.
        /// </summary>
        public X509Certificate2 X509Certificate2
        {
            get
            {
                string resourceName = "PribeVio.TESSALink.Mobile.tessalink_com.crt";
                var stream = typeof(App).Assembly.GetManifestResourceStream(resourceName);
                var memoryStream = new MemoryStream();
                stream.CopyTo(memoryStream);
                return new X509Certificate2(memoryStream.ToArray());
            }
        }

        private string GetFolderName(string tenantId)
        {
            // The folder is the part after the last colon, e.g. "abc:7" gives "7" and then "007";
            // with no colon, LastIndexOf returns -1 and the whole id is used.
            string directoryName = tenantId.Substring(tenantId.LastIndexOf(':') + 1);
            if (directoryName.Length < 3) directoryName = directoryName.PadLeft(3, '0');
            return directoryName;
        }
    }
}

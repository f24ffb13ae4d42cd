/*
 * Opens a local file in an external viewer once storage permission is held. Preview checks the
 * permission and asks for it if needed, then resolves a path from the URI and picks a MIME type
 * from the extension. It copies the file into Downloads and opens that copy with a view intent.
 * Unlisted extensions are only copied there. The host activity registers itself through Initialize
 * and forwards permission answers through OnRequestPermissionResult, so the plugin's pending
 * requests can complete.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;

using PribeVio.Ignite.ViewModels.Services;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace PribeVio.Ignite.Mobile.Android.Services
{
    public class FilePreviewService : IFilePreviewService
    {
        #region - Methods -

        public static void Initialize(Activity activity, Bundle bundle)
        {
            CrossCurrentActivity.Current.Init(activity, bundle);
        }

        public static void OnRequestPermissionResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public async Task<bool> Preview(Uri uri)
        {
            var status = await CrossPermissions.Current
                .CheckPermissionStatusAsync(Permission.Storage);

            // The user is prompted only when permission is missing, and a refusal throws instead
            // of returning false.
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current
                    .RequestPermissionsAsync(Permission.Storage);

                // The result needs exactly one entry, for storage, marked granted. A null
                // dictionary or any other answer counts as refusal.
                if (results == null || results.Count != 1 || !results.ContainsKey(Permission.Storage) || results[Permission.Storage] != PermissionStatus.Granted)
                {
                    throw new IgniteException("You must allow permission to use the storage in order to continue.");
                }
            }

            string fileFullName = uri.ToString();
            fileFullName = fileFullName.Replace("file://", string.Empty);

            if (!File.Exists(fileFullName))
            {
                // Second attempt with only the file name upper-cased: /sdcard/report.pdf becomes
                // /sdcard/REPORT.PDF.
                fileFullName = Path.Combine(Path.GetDirectoryName(fileFullName), Path.GetFileName(fileFullName).ToUpperInvariant());
            }

            if (!File.Exists(fileFullName))
            {
                return false;
            }

            var extension = Path.GetExtension(fileFullName);

            var mimeType = "*/*";

            switch (extension.ToLower())
            {
                case ".txt":
                    mimeType = "text/plain";
                    break;
                case ".doc":
                case ".docx":
                    mimeType = "application/msword";
                    break;
                case ".pdf":
                    mimeType = "application/pdf";
                    break;
                case ".xls":
                case ".xlsx":
                    mimeType = "application/vnd.ms-excel";
                    break;
                case ".jpg":
                case ".jpeg":
                case ".png":
                    mimeType = "image/jpeg";
                    break;
                default:
                    // save file to the downloads folder
                    SaveFileToDownloadsFolder(fileFullName);
                    // Unlisted extensions are copied to Downloads with no viewer opened, yet still
                    // report success.
                    return true;
            }

            string externalStorageState = global::Android.OS.Environment.ExternalStorageState;

            var filename = System.IO.Path.GetFileName(fileFullName);
            var externalPath = global::Android.OS.Environment.ExternalStorageDirectory.Path + "/" + global::Android.OS.Environment.DirectoryDownloads + "/" + filename;

            // Overwrites any same-named file in Downloads, and the viewer then opens this copy,
            // not the source.
            System.IO.File.WriteAllBytes(externalPath, System.IO.File.ReadAllBytes(fileFullName));

            Java.IO.File file = new Java.IO.File(externalPath);
            file.SetReadable(true);

            global::Android.Net.Uri uriAndroid = global::Android.Net.Uri.FromFile(file);
            Intent intent = new Intent(Intent.ActionView);

            intent.SetDataAndType(uriAndroid, mimeType);
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);

            // If no installed app handles the MIME type, Android throws here.
            Forms.Context.StartActivity(intent);

            return true;
        }

        /// <summary>
        /// Copies into the public Downloads directory under the same name. Does nothing if the
        /// source or the directory is missing.
        /// </summary>
        private void SaveFileToDownloadsFolder(string fileFullName)
        {
            if (File.Exists(fileFullName))
            {
                var dir = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).ToString();
                if (Directory.Exists(dir))
                {
                    dir = System.IO.Path.Combine(dir, System.IO.Path.GetFileName(fileFullName));
                    File.WriteAllBytes(dir, File.ReadAllBytes(fileFullName));
                }
            }
        }

        #endregion
    }
}

/*
 * Opens the signature pad as a modal page, prefilled with the given signature bytes, and returns
 * the saved image through a task completed from the view model's OnImageReady event. Storage
 * permission is checked first on the main thread. If it is refused, a translated error is shown
 * and the task completes with null.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.Forms;
using PribeVio.TESSALink.ViewModels.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class SignatureCaptureService : ISignatureCaptureService
    {
        public Task<byte[]> Capture(string fileName, ICurrentUser currentUser, byte[] userSignature)
        {
            // The TaskCompletionSource allows us to combine async & await with event-driven programming
            var taskCompletionSource = new TaskCompletionSource<byte[]>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                var storagePermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (storagePermissionStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

                    // Storage counts as granted only when the reply holds exactly one entry, for
                    // storage, with status Granted.
                    if (results == null || results.Count != 1 || !results.ContainsKey(Permission.Storage) || results[Permission.Storage] != PermissionStatus.Granted)
                    {
                        await App.AlertService.ShowError(App.TranslationService.Translate("YouMustAllowPermissionToUseTheStorageInOrderToContinue"));
                        taskCompletionSource.SetResult(null);
                        return;
                    }

                }

                // Create file name if it is not specified 
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Guid.NewGuid().ToString() + ".png";
                }

                // A tenant id "tenant::abc" gives the relative directory "abc/_new". The handler
                // below reads the signature from that path under the base work directory, so the
                // file must exist there when the event fires. Unlike the photo editor paths, the
                // file name keeps its original case.
                string folderName = currentUser.TenantId.Replace("tenant::", string.Empty);
                string directoryName = Path.Combine(folderName, "_new");
                var vm = new SignaturePadViewModel()
                {
                    SignatureImageBytes = userSignature,
                    FileName = Path.Combine(directoryName, fileName)
                };

                // Result will be set when this event is raised
                vm.OnImageReady += () =>
                {
                    var image = File.ReadAllBytes(Path.Combine(PribeVio.Ignite.ApplicationOptions.BaseWorkDirectory, vm.FileName));
                    taskCompletionSource.SetResult(image);
                };

                await App.NavigationService.NavigateModalAsync("SignatureView", vm);
            });

            return taskCompletionSource.Task;
        }
    }
}

/*
 * Captures or picks photos, optionally sends them through the modal image editor, and returns
 * image bytes. Capture and PickPhoto do the device work and return null on refusal, lack of
 * support or cancel. The three annotate methods run on the main thread, open ImageEditorPage, and
 * complete a TaskCompletionSource when the view model raises OnImageReady. Tenant paths use the
 * tenant id without its "tenant::" prefix plus a "_new" subfolder.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Mobile.Forms;
using PribeVio.TESSALink.ViewModels.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class PhotoCaptureService : IPhotoCaptureService
    {
        public async Task<byte[]> Capture(string fileName, ICurrentUser currentUser, IImageEditorService imageEditorService, ICurrentSessionService currentSessionService)
        {
            // A null or empty name gets a random GUID with a .png extension, so each unnamed
            // capture gets a distinct file name.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Guid.NewGuid().ToString() + ".png";
            }

            // For example, tenant id "tenant::abc" gives folder "abc" and directory "abc/_new"
            // where '/' is the path separator.
            string folderName = currentUser.TenantId.Replace("tenant::", string.Empty);
            string directoryName = Path.Combine(folderName, "_new");

            await CrossMedia.Current.Initialize();

            // Returns null before asking for any permission when there is no camera or photos
            // cannot be taken.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                return null;
            }


            
            // Permission is requested only when not already granted. The reply counts only if it
            // holds exactly one entry, for the camera, with status Granted; otherwise a translated
            // error is shown and null is returned.
            var cameraPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (cameraPermissionStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

                if (results == null || results.Count != 1 || !results.ContainsKey(Permission.Camera) || results[Permission.Camera] != PermissionStatus.Granted)
                {                    
                    await App.AlertService.ShowError(App.TranslationService.Translate("YouMustAllowPermissionToUseTheCameraInOrderToContinue"));
                    return await Task.FromResult<byte[]>(null);
                }

            }

            // Storage is checked after the camera in the same way, so refusing storage still ends
            // with null even though camera access was granted.
            var storagePermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (storagePermissionStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

                if (results == null || results.Count != 1 || !results.ContainsKey(Permission.Storage) || results[Permission.Storage] != PermissionStatus.Granted)
                {
                    await App.AlertService.ShowError(App.TranslationService.Translate("YouMustAllowPermissionToUseTheStorageInOrderToContinue"));
                    return await Task.FromResult<byte[]>(null);
                }

            }

            MediaFile photo;
            // The photo is stored under the tenant's _new directory with the given name, at a size
            // mapped from the session's photo resolution.
            photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { ModalPresentationStyle = MediaPickerModalPresentationStyle.OverFullScreen, RotateImage = true, Name = fileName, Directory = directoryName, AllowCropping = false, PhotoSize = MapResolutionEnum(currentSessionService.GetPhotoResolution()) });

            // A missing photo ends with null, the same result as a refusal, so callers cannot tell
            // the two cases apart.
            if (photo == null)
            {
                return null;
            }


            Stream photoStream = photo.GetStream();
            // The returned bytes are whatever the editor service's orientation change produces,
            // not the raw camera file.
            photoStream = imageEditorService.ChangeOrientation(photoStream);

            MemoryStream tempStream = new MemoryStream();
            photoStream.CopyTo(tempStream);


            return tempStream.ToArray();
        }
        /// <summary>
        /// Returns at once with a task that completes later: with null if capture yields nothing,
        /// with the edited file's bytes when OnImageReady fires, or with the exception caught on
        /// the main thread. The work is queued to the main thread because it navigates to a modal
        /// page.
        /// </summary>
        public Task<byte[]> CaptureAndAnnotate(string fileName, ICurrentUser currentUser, IImageEditorService imageEditorService, ICurrentSessionService currentSessionService)
        {
            // The TaskCompletionSource allows us to combine async & await with event-driven programming
            var taskCompletionSource = new TaskCompletionSource<byte[]>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                // Create file name if it is not specified 
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Guid.NewGuid().ToString() + ".png";
                }

                fileName = fileName.ToUpper();


                var cameraImage = await Capture(fileName, currentUser, imageEditorService, currentSessionService);
                if (cameraImage == null)
                {
                    // If the user cancels
                    taskCompletionSource.SetResult(null);
                    return;
                }

                string folderName = currentUser.TenantId.Replace("tenant::", string.Empty);
                string directoryName = Path.Combine(folderName, "_new");
                var vm = new ImageEditorViewModel()
                {
                    Image = cameraImage,
                    FileName = Path.Combine(directoryName, fileName)
                };

                // Result will be set when this event is raised
                vm.OnImageReady += () =>
                {
                    // The result is read from disk at the base work directory plus vm.FileName,
                    // not taken from vm.Image, so it is whatever file exists there when the event
                    // fires.
                    var image = File.ReadAllBytes(Path.Combine(PribeVio.Ignite.ApplicationOptions.BaseWorkDirectory, vm.FileName));
                    taskCompletionSource.SetResult(image);
                };

                await App.NavigationService.NavigateModalAsync("ImageEditorPage", vm);
                }
                catch (Exception ex)
                {
                    // Any failure in capture, path building or navigation completes the task with
                    // that exception instead of leaving it pending.
                    taskCompletionSource.TrySetException(ex);
                }
            });

            return taskCompletionSource.Task;
        }
        /// <summary>
        /// Works like Capture but picks from the gallery. It makes no permission checks and does no
        /// file naming, and returns null when picking is unsupported or nothing is picked.
        /// </summary>
        public async Task<byte[]> PickPhoto(IImageEditorService imageEditorService)
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return null;
            }


            MediaFile photo;
            photo = await CrossMedia.Current.PickPhotoAsync();

            if (photo == null)
            {
                return null;
            }


            Stream photoStream = photo.GetStream();
            photoStream = imageEditorService.ChangeOrientation(photoStream);

            MemoryStream tempStream = new MemoryStream();
            photoStream.CopyTo(tempStream);


            return tempStream.ToArray();
        }
        /// <summary>
        /// Follows the same flow as CaptureAndAnnotate, but the image comes from PickPhoto and the
        /// tenant directory is built only after a photo was picked.
        /// </summary>
        public Task<byte[]> PickPhotoAndAnnotate(string fileName, ICurrentUser currentUser, IImageEditorService imageEditorService)
        {
            // The TaskCompletionSource allows us to combine async & await with event-driven programming
            var taskCompletionSource = new TaskCompletionSource<byte[]>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                var pickedPhoto = await PickPhoto(imageEditorService);
                if (pickedPhoto == null)
                {
                    // If the user cancels
                    taskCompletionSource.SetResult(null);
                    return;
                }

                string folderName = currentUser.TenantId.Replace("tenant::", string.Empty);
                string directoryName = Path.Combine(folderName, "_new");

                // Unlike capture, no name is generated here, so a null fileName throws inside the
                // main-thread callback and the task completes with that exception.
                fileName = fileName.ToUpper();
                var vm = new ImageEditorViewModel()
                {
                    Image = pickedPhoto,
                    FileName = Path.Combine(directoryName, fileName)
                };

                // Result will be set when this event is raised
                vm.OnImageReady += () =>
                {
                    var image = File.ReadAllBytes(Path.Combine(PribeVio.Ignite.ApplicationOptions.BaseWorkDirectory, vm.FileName));
                    taskCompletionSource.SetResult(image);
                };

                await App.NavigationService.NavigateModalAsync("ImageEditorPage", vm);
                }
                catch (Exception ex)
                {
                    taskCompletionSource.TrySetException(ex);
                }
            });

            return taskCompletionSource.Task;
        }
        /// <summary>
        /// Sends existing bytes straight to the editor with no capture or pick step. The tenant id
        /// is passed in directly, and a null fileName ends the task with the exception from
        /// ToUpper.
        /// </summary>
        public Task<byte[]> PhotoAnnotate(string tenantId, string fileName, byte[] photo)
        {
            // The TaskCompletionSource allows us to combine async & await with event-driven programming
            var taskCompletionSource = new TaskCompletionSource<byte[]>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                string folderName = tenantId.Replace("tenant::", string.Empty);
                string directoryName = Path.Combine(folderName, "_new");

                fileName = fileName.ToUpper();

                var vm = new ImageEditorViewModel()
                {
                    Image = photo,
                    FileName = Path.Combine(directoryName, fileName)
                };

                // Result will be set when this event is raised
                vm.OnImageReady += () =>
                {
                    var image = File.ReadAllBytes(Path.Combine(PribeVio.Ignite.ApplicationOptions.BaseWorkDirectory, vm.FileName));
                    taskCompletionSource.SetResult(image);
                };

                await App.NavigationService.NavigateModalAsync("ImageEditorPage", vm);
                }
                catch (Exception ex)
                {
                    taskCompletionSource.TrySetException(ex);
                }
            });

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Default maps to Full size, and any value not listed falls back to Medium.
        /// </summary>
        private PhotoSize MapResolutionEnum(PhotoResolution photoResolution)
        {
            switch (photoResolution)
            {
                case PhotoResolution.Large:
                    return PhotoSize.Large;

                case PhotoResolution.Medium:
                    return PhotoSize.Medium;

                case PhotoResolution.Small:
                    return PhotoSize.Small;

                case PhotoResolution.Default:
                    return PhotoSize.Full;

                default:
                    return PhotoSize.Medium;
            }
        }
    }
}

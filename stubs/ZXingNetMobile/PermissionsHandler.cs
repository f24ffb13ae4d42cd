// Stands in for ZXing.Net.Mobile.Android.PermissionsHandler of the ZXing.Net.Mobile package (Android).
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace ZXing.Net.Mobile.Android
{
    /// <summary>
    /// Asks the user for the camera before the scanner opens it. The activity's permission callback must be
    /// forwarded to <see cref="OnRequestPermissionsResult"/>, or a pending request never completes.
    /// </summary>
    public static class PermissionsHandler
    {
        public const string CameraPermission = "android.permission.CAMERA";

        private const int PermissionRequestCode = 101;

        private static readonly object Gate = new object();
        private static TaskCompletionSource<bool> _pendingRequest;

        /// <summary>True when the app does not hold the camera permission yet.</summary>
        public static bool NeedsPermissionRequest(Context context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            return context.CheckSelfPermission(CameraPermission) != Permission.Granted;
        }

        /// <summary>
        /// Asks for the camera when it is not granted yet; completes with whether the app may use it. A request
        /// already waiting for the user's answer is shared rather than asked twice.
        /// </summary>
        public static Task<bool> RequestPermissionsAsync(Activity activity)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));

            if (!NeedsPermissionRequest(activity))
                return Task.FromResult(true);

            lock (Gate)
            {
                if (_pendingRequest != null)
                    return _pendingRequest.Task;
                _pendingRequest = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            var task = _pendingRequest.Task;
            activity.RequestPermissions(new[] { CameraPermission }, PermissionRequestCode);
            return task;
        }

        /// <summary>
        /// The activity's permission callback. Answers for other requests are ignored; the camera request
        /// completes with true only when the camera was granted.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode != PermissionRequestCode)
                return;

            TaskCompletionSource<bool> pending;
            lock (Gate)
            {
                pending = _pendingRequest;
                _pendingRequest = null;
            }
            if (pending == null)
                return;

            var granted = false;
            if (permissions != null && grantResults != null)
            {
                for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
                {
                    if (permissions[i] == CameraPermission)
                        granted = grantResults[i] == Permission.Granted;
                }
            }
            pending.TrySetResult(granted);
        }
    }
}

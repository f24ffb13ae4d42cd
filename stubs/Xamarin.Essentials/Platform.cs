// Stands in for Xamarin.Essentials.Platform (the Android hooks) of the Xamarin.Essentials package.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Permission = Android.Content.PM.Permission;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's Android context and current activity, and the answers to the permission requests
    /// Xamarin.Essentials makes. The app calls <see cref="Init"/> from its activity, and hands the
    /// activity's permission results to <see cref="OnRequestPermissionsResult"/>.
    /// </summary>
    public static class Platform
    {
        private static readonly ConcurrentDictionary<int, TaskCompletionSource<Permission[]>> PendingRequests = new ConcurrentDictionary<int, TaskCompletionSource<Permission[]>>();
        private static int _nextRequestCode = 24000;
        /// <summary>
        /// This is a strong reference, unlike Xamarin.Essentials, which keeps the current activity
        /// in a weak reference; here OnActivityDestroyed clears it instead.
        /// </summary>
        private static Activity _currentActivity;
        private static LifecycleListener _listener;

        public static void Init(Activity activity, Bundle bundle)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));
            if (_listener == null)
            {
                _listener = new LifecycleListener();
                activity.Application.RegisterActivityLifecycleCallbacks(_listener);
            }
            _currentActivity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (PendingRequests.TryRemove(requestCode, out var request))
                request.TrySetResult(grantResults);
        }

        internal static Context AppContext => Application.Context;

        internal static Activity CurrentActivity
            => _currentActivity ?? throw new InvalidOperationException("The current Activity can not be detected. Ensure that you have called Init in your Activity or Application class.");

        /// <summary>
        /// Asks the user for the permissions through the current activity and waits for the answers.
        /// </summary>
        internal static Task<Permission[]> RequestPermissionsAsync(string[] permissions)
        {
            var activity = CurrentActivity;
            var requestCode = Interlocked.Increment(ref _nextRequestCode);
            var request = new TaskCompletionSource<Permission[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            PendingRequests[requestCode] = request;
            activity.RequestPermissions(permissions, requestCode);
            return request.Task;
        }

        private sealed class LifecycleListener : Java.Lang.Object, IActivityLifecycleCallbacks
        {
            public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => _currentActivity = activity;

            public void OnActivityStarted(Activity activity)
            {
            }

            public void OnActivityResumed(Activity activity) => _currentActivity = activity;

            public void OnActivityPaused(Activity activity)
            {
            }

            public void OnActivityStopped(Activity activity)
            {
            }

            public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
            {
            }

            public void OnActivityDestroyed(Activity activity)
            {
                if (_currentActivity == activity)
                    _currentActivity = null;
            }
        }
    }
}

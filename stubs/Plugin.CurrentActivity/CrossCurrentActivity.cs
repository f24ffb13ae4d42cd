// Stands in for Plugin.CurrentActivity: keeps track of the app's activity in front, following the activity
// lifecycle callbacks of the application.
using System;
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    /// <summary>
    /// Keeps a weak reference to the activity in front: Init sets it and registers the lifecycle
    /// callbacks once, creating or resuming an activity makes it current, and destroying the
    /// current one clears it.
    /// </summary>
    public interface ICurrentActivity
    {
        /// <summary>The activity in front (the last one created or resumed that is not destroyed).</summary>
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        private static readonly Lazy<ICurrentActivity> Implementation = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => Implementation.Value;
    }

    internal sealed class CurrentActivityImplementation : ICurrentActivity, IActivityLifecycleCallbacks
    {
        private readonly object _gate = new object();
        private WeakReference<Activity> _activity;
        private bool _registered;

        public Activity Activity
        {
            get
            {
                lock (_gate) return _activity != null && _activity.TryGetTarget(out var activity) ? activity : null;
            }
            set
            {
                lock (_gate) _activity = value == null ? null : new WeakReference<Activity>(value);
            }
        }

        /// <summary>Takes the activity as current and follows the application's activities from then on.</summary>
        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity ?? throw new ArgumentNullException(nameof(activity));
            lock (_gate)
            {
                if (_registered) return;
                _registered = true;
            }
            activity.Application.RegisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;

        public void OnActivityResumed(Activity activity) => Activity = activity;

        public void OnActivityStarted(Activity activity)
        {
        }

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
            lock (_gate)
            {
                if (_activity != null && _activity.TryGetTarget(out var current) && current == activity) _activity = null;
            }
        }
    }
}

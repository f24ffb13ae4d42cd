// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts a Xamarin.Forms
// application, passes the activity's lifecycle on to it (start, sleep, resume), shows it on the platform's screen
// (here the console) and hands the back key to its pages.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Xamarin.Forms.Application _application;
        private ConsoleScreen _screen;
        private bool _startSent;
        private bool _paused;

        /// <summary>Shows the application: its main page and everything it navigates to, until the activity ends.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (!Forms.IsInitialized)
            {
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before this");
            }
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            _screen?.Dispose();
            _screen = new ConsoleScreen(this, application);
            _screen.Start();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_startSent)
            {
                _startSent = true;
                _application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                _application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            _screen?.Dispose();
            _screen = null;
            base.OnDestroy();
        }

        /// <summary>The pages handle the back key first; at the first page the activity finishes, closing the app.</summary>
        public override void OnBackPressed()
        {
            if (_screen != null && _screen.SendBackButtonPressed()) return;
            base.OnBackPressed();
        }
    }
}

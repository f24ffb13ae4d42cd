/*
 * Hosts the single launcher activity that boots the app. OnCreate runs a fixed order: it loads
 * configuration from the packaged appsettings.json, activates Couchbase Lite, and registers
 * services in the shared ApplicationInitializer collection. It then applies the main theme, runs
 * the base activity setup and the activity-bound plugins and Forms, and finally creates and loads
 * the App. Because the activity is single-task, login callback URLs matched by the intent filter
 * and NFC intents reach OnNewIntent. From there, NFC intents go to the NFC plugin and the intent's
 * data string goes to ActivityMediator. Exceptions raised during startup, in OnNewIntent and by
 * the runtime are reported to App Center Crashes.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using System;
using Android.Content;
using XApp = Xamarin.Essentials.Platform;
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode.Android;
using Rg.Plugins.Popup;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using PribeVio.Ignite.Mobile.HID.Android;
using PribeVio.Ignite.Mobile.HID;
using PribeVio.Ignite.Mobile.NFC.Android;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.Bootstrap.Mobile;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Configuration;
using Plugin.NFC;
using PribeVio.Ignite.Mobile.Android.Services;
using Plugin.Permissions;
using PribeVio.TESSALink.Mobile.Droid.IO;
using Auth0.OidcClient;
using IdentityModel.OidcClient;

namespace PribeVio.TESSALink.Mobile.Droid
{
    //Android.Content.PM.ConfigChanges.SmallestScreenSize removing this flag allows the screen to rotate on replicated devices
    [Activity(Label = "TESSALink", Icon = "@drawable/icon_120", Theme = "@style/splashscreen",
                LaunchMode = LaunchMode.SingleTask, MainLauncher = true,
                ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden) ]
    [IntentFilter(new[] { Intent.ActionView },
            Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
            DataScheme = "com.pribevio.tessalink",
            DataHost = "login.example",
            DataPathPrefix = "/android/com.pribevio.tessalink/callback")]
    public class MainActivity : FormsAppCompatActivity
    {
        // Set once the App has been created in OnCreate; null until then.
        public static App App { get; private set; }
        // Public static and settable, so this client and its authorize state are shared by any
        // code holding the activity type.
        public static Auth0Client Auth0Client { get; set; }
        public static AuthorizeState AuthorizeState { get; set; }
        // Starts with an empty handler, so invoking the event works even with no subscribers.
        public static event Action<string> TagRead = (e) => { };

        static Activity activity;
        static Android.Content.IntentFilter[] filters;
        static PendingIntent pendingIntent;

        // Passes the same result to the barcode reader, the file preview service and the
        // permissions plugin, then to the base class, so whichever of them asked for the
        // permission sees the answer.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            BarcodeReaderService.OnRequestPermissionResult(requestCode, permissions, grantResults);
            FilePreviewService.OnRequestPermissionResult(requestCode, permissions, grantResults);

            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Added before any other startup step, so exceptions from the rest of the process
                // reach the App Center report.
                AppDomain.CurrentDomain.UnhandledException += UnhandledException;

                //Configure Ignite SDK Settings
                ApplicationConfiguration.ConfigurationRoot = new ConfigurationBuilder()
                    .AddJsonFile(new AndroidResourceFileProvider(), "appsettings.json", false, false)
                    .Build();

                //Configure Couchbase Lite
                var context = ApplicationContext;
                // Uses the application context rather than the activity, so the database setup
                // does not hold on to this activity.
                Couchbase.Lite.Support.Droid.Activate(context);

                //Dependencies
                var filePreviewService = new FilePreviewService();

                // App
                var applicationManager = new ApplicationManager(filePreviewService);
                // Assigned before the App instance is created and loaded.
                App.ApplicationManager = applicationManager;

                // Application Dependencies
                ApplicationInitializer.RegisterSingletonInstance<IApplicationManager, ApplicationManager>(applicationManager);

                // Platform Dependencies
                ApplicationInitializer.RegisterSingletonType<IApplicationInformation, ApplicationInformation>();

                // App Services
                ApplicationInitializer.RegisterSingletonType<PribeVio.TESSALink.ViewModels.Services.IAuth0Service, Services.Auth0Service>();
                ApplicationInitializer.RegisterSingletonType<PribeVio.TESSALink.ViewModels.Services.IImageEditorService, Services.ImageEditorService>();

                // Essential Services
                PribeVio.Ignite.Mobile.Android.Extensions.ServiceCollectionExtensions.AddFilePreview(ApplicationInitializer.ServiceCollection);

                // HID Reader Services
                var hidReaderOption = new HIDReaderOptions { Message = "Ready to scan" };
                // Registered before the HID reader service is initialized with this activity
                // further down.
                PribeVio.Ignite.Mobile.HID.Android.Extensions.ServiceCollectionExtensions.AddHIDReader(ApplicationInitializer.ServiceCollection, hidReaderOption);

                // Replaces the splash theme named in the Activity attribute, and must come before
                // base.OnCreate for the window to use the main theme.
                SetTheme(Resource.Style.MainTheme);

                //Stop application from freezing when going to another activity while exporting to xml
                var builder = new StrictMode.VmPolicy.Builder();
                // A builder with no detections set produces a VM policy with no checks or
                // penalties, replacing any policy in force.
                StrictMode.SetVmPolicy(builder.Build());

                // Runs after the theme is set and before the plugins below, which are given this
                // activity.
                base.OnCreate(savedInstanceState);

                //Enable CaptioRecord Scanning
                BarcodeReaderService.Initialize();

                //Dependencies
                CrossCurrentActivity.Current.Init(this, savedInstanceState);
                // Each plugin is given this activity and the saved state, so all of them need
                // base.OnCreate to have run first.
                FilePreviewService.Initialize(this, savedInstanceState);
                PribeVio.Ignite.Mobile.HID.Android.HIDReaderService.Initialize(this, savedInstanceState);
                XApp.Init(this, savedInstanceState);
                Popup.Init(this, savedInstanceState);

                //NFC Reader Services
                var nfcOptions = new NfcReaderOptions { ImageSource = "rfid_chip_128.png" };
                // Takes the activity and bundle as well, so it has to follow the activity setup
                // above.
                PribeVio.Ignite.Mobile.NFC.Android.Extensions.ServiceCollectionExtensions.AddNfcReaderServices(ApplicationInitializer.ServiceCollection, this, savedInstanceState, nfcOptions);

                // Initializes the image renderer ahead of Forms.Init.
                FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
                Xamarin.Forms.Forms.Init(this, savedInstanceState);

                // Removing the handler before adding it stops this instance from subscribing
                // twice.
                AndroidEnvironment.UnhandledExceptionRaiser -= UnhandledException;
                AndroidEnvironment.UnhandledExceptionRaiser += UnhandledException;

                // Comes after Forms.Init, which the maps package builds on.
                Xamarin.FormsMaps.Init(this, savedInstanceState);


                // Created only after every registration and platform init above.
                App = new App();

                LoadApplication(App);

                // Resize mode shrinks the page when the soft keyboard opens; Application.Current
                // is the App just loaded.
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                    .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            }
            catch (Exception e)
            {
                // Any startup failure is logged and rethrown, so the activity does not stay open
                // without a loaded app.
                Crashes.TrackError(e);
                throw;
            }
        }

        // Because the method is async void, an exception here would take down the process, so each
        // one is reported and swallowed. DataString is forwarded even for NFC intents, where it
        // may be null.
        protected override async void OnNewIntent(Intent intent)
        {
            try
            {
                base.OnNewIntent(intent);

                CrossNFC.OnNewIntent(intent);

                ActivityMediator.Instance.Send(intent.DataString);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
        }


        protected override void OnResume()
        {
            base.OnResume();
            // Keeps a static reference to whichever instance was resumed last.
            activity = this;
        }

        // ExceptionObject need not be an Exception, so only real Exception instances are reported.
        async void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var errorDetail = string.Empty;
            var exception = e.ExceptionObject as Exception;

            if (null != exception)
            {
                errorDetail = exception.Message;

                Crashes.TrackError(exception);
            }
        }

        void UnhandledException(object sender, RaiseThrowableEventArgs e)
        {
            // Marking the exception as handled tells the Android runtime not to end the process
            // after it is reported.
            e.Handled = true;
            Crashes.TrackError(e.Exception);
        }


    }
}

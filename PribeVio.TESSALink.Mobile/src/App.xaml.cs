/*
 * Sets up the mobile app at start-up: the constructor reads a preference to choose between a
 * production login flow and a preview page, registers services and view models with
 * ApplicationInitializer, configures translations, and then sets the starting page. All service
 * and view registrations come before any page is initialized, and in the production branch the
 * container-backed static properties are read only after ApplicationInitializer.Initialize has
 * returned. Static properties expose shared objects through App without going through the
 * container.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Mobile.Barcode.Extensions;
using PribeVio.Ignite.Mobile.Services;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.Ignite.Services.Maps;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink;
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Assets.Modals.SaveAndFillForm;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using System;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// microsoft appcenter reference
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace PribeVio.TESSALink.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Application
	{
        /// <summary>
        /// Static slots shared across the app; this constructor assigns only ServiceProvider,
        /// BackgroundProcessingService, DomainServiceProxy and MobileAppOptions, and the first
        /// three only in the production branch.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }
		public static ITagReader TagReader { get; set; }
        public static ITagReader NativeReader { get; set; }
        public static bool RefreshHomeView { get; set; }
        public NavigationPage NavigationPage { get; private set; }
        public static IApplicationManager ApplicationManager { get; set; }
        public static IBranchService BranchService { get; set; }
        public static MobileAppOptions MobileAppOptions { get; private set; }
        public static IBackgroundProcessingService BackgroundProcessingService { get; set; }
        public static IDomainServiceProxy DomainServiceProxy { get; set; }

        public App()
		{
            // Register license used under Xamarin iOS and Android
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            InitializeComponent();

            // Defaults to production; when a uiPreview preference has been stored, its boolean
            // value replaces the default, so a stored false selects the preview branch below and a
            // stored true keeps production.
            var isProductionEnvironment = true;
            if (Preferences.ContainsKey("uiPreview"))
            {
                isProductionEnvironment = Preferences.Get("uiPreview", true);
            }

            var configurationRoot = ApplicationConfiguration.ConfigurationRoot;
            // Connected services are switched on before CurrentSessionService and its application
            // mode are registered below.
            CurrentSessionService.SetUseConnectedServices(true);

            // Options are bound by section name from the same configuration root used for maps
            // services and MobileAppOptions.
            ApplicationInitializer.ServiceCollection.Configure<ExternalServiceOptions>(configurationRoot.GetSection("ExternalServiceOptions"));
            // Calls that pass an argument register an object this class already holds, so the
            // container and App share that one instance; calls without an argument only name the
            // implementation type.
            ApplicationInitializer.RegisterSingletonInstance<ICurrentSessionService, ICurrentSessionService>(CurrentSessionService);
            ApplicationInitializer.RegisterSingletonInstance<IApplicationMode, IApplicationMode>(CurrentSessionService.CurrentApplicationMode);
            ApplicationInitializer.RegisterSingletonInstance<ICurrentUser, ICurrentUser>(CurrentUser);
            ApplicationInitializer.RegisterSingletonInstance<INavigationService, INavigationService>(NavigationService);
            ApplicationInitializer.ServiceCollection.Configure<ClientAuthenticationOptions>(configurationRoot.GetSection("ClientAuthenticationOptions"));
            ApplicationInitializer.RegisterSingletonInstance<IReaderConnectionManager, ReaderConnectionManager>(ReaderConnectionManager);
            // Appearance and labels for the barcode scanning screen, handed to AddBarcodeReader
            // just below.
            BarcodeReaderOptions barcodeReaderOptions = new BarcodeReaderOptions()
            {
                BarBackgroundColor = Color.FromHex("#145396"),
                BarTextColor = Color.White,
                DismissButtonText = "Close",
                Title = "Read Barcode"
            };
            
            ApplicationInitializer.ServiceCollection.AddBarcodeReader(barcodeReaderOptions);
            ApplicationInitializer.RegisterSingletonInstance<IAlertService, AlertService>(AlertService);
            ApplicationInitializer.RegisterSingletonType<IEmailService, Services.EmailService>();
            ApplicationInitializer.ServiceCollection.AddMapsServices(configurationRoot);
            ApplicationInitializer.RegisterSingletonType<IExceptionHandlerService, ExceptionHandlerService>();
            ApplicationInitializer.RegisterSingletonInstance<IGeolocationService, GeolocationService>(GeolocationService);
            ApplicationInitializer.RegisterSingletonType<ILoadingService, LoadingService>();
            ApplicationInitializer.RegisterSingletonType<ILoginService, LoginService2>();
            ApplicationInitializer.RegisterSingletonType<IUserProfileService, UserProfileService>();
            ApplicationInitializer.RegisterSingletonInstance<IPhotoCaptureService, IPhotoCaptureService>(PhotoCaptureService);
            ApplicationInitializer.RegisterSingletonInstance<ISignatureCaptureService, ISignatureCaptureService>(SignatureCaptureService);
            ApplicationInitializer.RegisterSingletonInstance<IFilePickerService, IFilePickerService>(FilePickerService);
            ApplicationInitializer.RegisterSingletonType<IPdfService, DummyPdfService>();
            ApplicationInitializer.RegisterSingletonType<IReport, ReportService>();
            ApplicationInitializer.RegisterSingletonType<ITestBenchService, TestBenchService>();
            ApplicationInitializer.RegisterSingletonInstance<ITranslationService, TranslationService>(TranslationService);
            ApplicationInitializer.RegisterSingletonType<ISaveAndFillFormViewModel, SaveAndFillFormViewModel>();
            ApplicationInitializer.RegisterSingletonType<IAttachmentService, AttachmentService>();
            ApplicationInitializer.RegisterSingletonType<ISharingService, SharingService>();
            ApplicationInitializer.RegisterSingletonType<INotificationService, NotificationService>();
            ApplicationInitializer.RegisterSingletonType<IBranchService, BranchService>();
            ApplicationInitializer.RegisterSingletonType<INetworkService, NetworkService>();

            // Views are registered after every service and before either Initialize call below, so
            // the page being initialized can be resolved with its dependencies.
            RegisterViews(isProductionEnvironment);
            // Translation settings are set before the first page is initialized; if the {0} in
            // ResourceFileNamePattern were filled with en, the resource name looked up in this
            // assembly would be PribeVio.TESSALink.Mobile.Services.Translations.en.json.
            TranslationService.AssemblyWithTranslationFiles = typeof(App).Assembly;
            TranslationService.JsonString = GetTranslationFile();
            TranslationService.ResourceFileNamePattern = "PribeVio.TESSALink.Mobile.Services.Translations.{0}.json";

            Page homePage = null;
            if (isProductionEnvironment)
            {
                // Production starts at LoginOptionsView wrapped in a NavigationPage, so later
                // pages can be pushed onto a navigation stack.
                homePage = new NavigationPage(ApplicationInitializer.Initialize<LoginOptionsView>());
                ServiceProvider = ApplicationInitializer.ServiceProvider;
                // GetRequiredService throws if either service is not registered, which would stop
                // start-up in the constructor.
                BackgroundProcessingService = ApplicationInitializer.ServiceProvider.GetRequiredService<IBackgroundProcessingService>();
                DomainServiceProxy = ApplicationInitializer.ServiceProvider.GetRequiredService<IDomainServiceProxy>();
                MainPage = homePage;
            }
            else
            {
                // Preview starts directly at MainContentPage with no NavigationPage wrapper, and
                // leaves ServiceProvider, BackgroundProcessingService and DomainServiceProxy
                // unassigned here.
                homePage = ApplicationInitializer.Initialize<MainContentPage>();
            }

            // Read from configuration in both branches; the private setter means only App can set
            // it.
            MobileAppOptions = ApplicationConfiguration.Get<MobileAppOptions>();

            // Assigned for both branches; in production this repeats the earlier assignment with
            // the same page.
            MainPage = homePage;
        }
	}
}

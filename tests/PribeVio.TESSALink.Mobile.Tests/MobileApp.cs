using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.Ignite.ViewModels.Services;
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Device.PlatformServices as Forms.Init sets it on Android, for a test process: main-thread work runs at
    /// once on the calling thread, timers on the thread pool.
    /// </summary>
    sealed class TestPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainThread.IsCurrent;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
        public Ticker CreateTicker() => new TestTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() { }
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () => { do { await Task.Delay(interval); } while (callback()); });
        }

        internal sealed class Resources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        internal sealed class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class TestTicker : Ticker
        {
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }

    /// <summary>
    /// The UI thread: one thread running posted work in order, whose awaits come back to it (as Android's main looper).
    /// </summary>
    static class MainThread
    {
        static readonly System.Collections.Concurrent.BlockingCollection<Action> Queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        static readonly Thread Thread;

        static MainThread()
        {
            Thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new Context());
                foreach (var action in Queue.GetConsumingEnumerable())
                {
                    try { action(); } catch (Exception e) { Console.Error.WriteLine(e); }
                }
            }) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public static bool IsCurrent => Thread.CurrentThread == Thread;

        public static void Post(Action action) => Queue.Add(action);

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// The mobile app as App() joins it in the default layout: App.RegisterViews(true) over the container,
    /// with the platform and domain services the screens need played by fakes, and App.xaml's resources
    /// on the current Application. Built once per test process (RegisterViews builds App's static state).
    /// </summary>
    public static class MobileApp
    {
        static readonly object Gate = new object();
        static bool _started;

        public static ServiceProxy Domain { get; } = new ServiceProxy();
        public static (IApplicationManager Service, Fake<IApplicationManager> Fake) ApplicationManager { get; } = Fake<IApplicationManager>.Create();
        public static UserProfile[] Profiles { get; set; } = new UserProfile[0];
        public static (IUserProfileService Service, Fake<IUserProfileService> Fake) UserProfiles { get; } =
            Fake<IUserProfileService>.Create((name, args) => name == "GetProfiles" ? Profiles : null);
        public static (INetworkService Service, Fake<INetworkService> Fake) Network { get; } =
            Fake<INetworkService>.Create((name, args) => name == "CheckConnectionSpeed" ? (object)12.5 : name == "GetConnectionQuality" ? "Good" : null);

        public static void Start()
        {
            lock (Gate)
            {
                if (_started) return;
                Device.PlatformServices = new TestPlatformServices();
                Device.Info = new TestPlatformServices.Info();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, TestPlatformServices.Resources>();
                var application = new Application();
                // App.xaml's own namespaces name no assembly: they are the app's.
                var xaml = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "App.xaml")),
                    "clr-namespace:([A-Za-z.]+)\"", "clr-namespace:$1;assembly=PribeVio.TESSALink.Mobile\"");
                application.LoadFromXaml(xaml);
                Application.Current = application;

                // As MainActivity does once the activity exists (popups only keep the context).
                Rg.Plugins.Popup.Popup.Init(new Android.Content.ContextWrapper(null), null);
                App.ApplicationManager = ApplicationManager.Service;
                var services = ApplicationInitializer.ServiceCollection;
                services.AddSingleton(App.CurrentSessionService);
                services.AddSingleton(App.CurrentSessionService.CurrentApplicationMode);
                services.AddSingleton(App.CurrentUser);
                services.AddSingleton<IDomainServiceProxy>(Domain);
                services.AddSingleton(ApplicationManager.Service);
                services.AddSingleton(UserProfiles.Service);
                services.AddSingleton(Network.Service);
                services.AddSingleton(Fake<IAuth0Service>.Create().Service);
                services.AddSingleton(Fake<IFilePreviewService>.Create().Service);
                services.AddSingleton(Fake<IDeletableDatabase>.Create().Service);
                services.AddSingleton(Fake<IInstrumentation>.Create().Service);
                services.AddSingleton(Fake<IExceptionHandlerService>.Create().Service);
                services.AddSingleton(Fake<PribeVio.Ignite.Mobile.NFC.INfcReaderService>.Create().Service);
                services.AddSingleton(Fake<PribeVio.Ignite.Mobile.Barcode.IBarcodeReaderService>.Create().Service);
                services.AddSingleton<IAlertService>(App.AlertService);
                services.AddSingleton<INavigationService>(App.NavigationService);
                App.RegisterViews(true);
                _started = true;
            }
        }

        /// <summary>Runs a user's action on the UI thread and waits for its synchronous part.</summary>
        public static void OnMain(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            MainThread.Post(() => { try { action(); done.SetResult(true); } catch (Exception e) { done.SetException(e); } });
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>A fresh main page, as the app shows its first screen: a NavigationPage.</summary>
        public static NavigationPage Show(Page first)
        {
            NavigationPage main = null;
            OnMain(() =>
            {
                // A popup an earlier test left open (an alert shown after it ended) is not this test's.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
                main = new NavigationPage(first ?? new ContentPage());
                Application.Current.MainPage = main;
            });
            return main;
        }

        public static Page Top
        {
            get
            {
                Page top = null;
                OnMain(() => top = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault());
                return top;
            }
        }

        /// <summary>A screen as the app's container builds it, built on the UI thread.</summary>
        public static TPage Create<TPage>() where TPage : Page
        {
            TPage page = null;
            OnMain(() => page = (TPage)App.ServiceProvider.GetService(typeof(TPage)));
            return page;
        }

        /// <summary>What Android's ExtendedContentPageRenderer does when a page's view is attached to the window.</summary>
        public static void Attach(Page page)
        {
            if (page is ExtendedContentPage extended)
                OnMain(() => MessagingCenter.Send(extended, "PageLoaded"));
        }

        /// <summary>Waits for the app's alert, returns its texts and taps its (visible) first button.</summary>
        public static async Task<string[]> AcknowledgeAlert()
        {
            await Wait.Until(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<Popups.AlertPopup>().Any());
            var alert = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<Popups.AlertPopup>().Last();
            var texts = alert.Content.LogicalChildren.OfType<Label>().Select(x => x.Text).ToArray();
            OnMain(() => ((IButtonController)alert.Content.LogicalChildren.OfType<Button>().First(x => x.IsVisible)).SendClicked());
            await Wait.Until(() => !Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(alert));
            return texts;
        }

        /// <summary>Lets each loading view the app pushes appear and do its work until the screen wanted shows.</summary>
        public static async Task<TPage> Shows<TPage>() where TPage : Page
        {
            while (true)
            {
                await Wait.Until(() => Top is Views.LoadingView || Top is TPage);
                if (Top is TPage page)
                    return page;
                var loading = Top;
                Attach(loading);
                await Wait.Until(() => Top != loading);
            }
        }

        /// <summary>Every element below a root, depth first.</summary>
        public static IEnumerable<Element> Descendants(Element root) =>
            root.LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));
    }
}

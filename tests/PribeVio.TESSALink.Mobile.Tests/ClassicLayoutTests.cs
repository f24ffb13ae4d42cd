/*
 * Tests classic-layout pages, mostly inside Classic. Classic registers fakes for the services the
 * app would add itself, switches the app to the classic views, runs the test with the main
 * navigation page, and switches back to the default views even when the test fails. PinPage builds
 * the PIN page around a PinViewModel whose alert and translation services are fakes, and records
 * each alert in _alerts. Tap, Views, Modal and Resolve serve the whole partial class: they press a
 * button found by its text, walk the logical tree, wait for a modal page and resolve a service on
 * the main thread. Tests then wait for the expected page, popup, call or text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.Mobile.Login;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.ViewModels.FracLog;
using PribeVio.TESSALink.ViewModels.Import;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Classic layout pages: the PIN page (keypad, entry and Confirm joined to PinViewModel), the
    /// form's Pass popup, and the menu pages reached by key through the classic navigation.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public partial class ClassicLayoutTests
    {
        /// <summary>
        /// One entry per alert call, written as "method:first argument" by the alert fake that
        /// PinPage creates.
        /// </summary>
        readonly List<string> _alerts = new List<string>();

        /// <summary>
        /// xUnit creates a new instance for each test, so _alerts starts empty in every test.
        /// </summary>
        public ClassicLayoutTests() => MobileApp.Start();

        (PinView Page, PinViewModel Screen) PinPage(string originalPin)
        {
            var alerts = Fake<IAlertService>.Create((name, args) =>
            {
                _alerts.Add(name + ":" + args.FirstOrDefault());
                return null;
            }).Service;
            // Translate returns its key unchanged, so alerts carry the key instead of English
            // text.
            var translation = Fake<ITranslationService>.Create((name, args) => name == "Translate" ? args[0] : null).Service;
            // With OriginalPin set, the keyed PIN must match it; the first test passes null, and
            // its PIN is accepted.
            var screen = new PinViewModel(App.CurrentUser, alerts, Fake<INavigationService>.Create().Service, translation) { OriginalPin = originalPin };
            PinView page = null;
            // The view is created on the main thread, as Xamarin.Forms elements are meant to be.
            MobileApp.OnMain(() => page = new PinView { BindingContext = screen });
            return (page, screen);
        }

        static void Tap(Page page, string text) =>
            MobileApp.OnMain(() => ((IButtonController)page.LogicalChildren.OfType<View>().SelectMany(Views).OfType<Button>().First(x => x.Text == text)).SendClicked());

        static IEnumerable<Element> Views(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Views));

        [Fact]
        public async Task The_pin_keyed_on_the_pin_page_is_confirmed_through_its_view_model()
        {
            var (page, screen) = PinPage(null);
            string entered = null;
            screen.PinEntered += pin => entered = pin;

            // Delete removes the last digit, so 1, 2, 3, 4, Delete, 5 leaves 1235.
            foreach (var digit in new[] { "1", "2", "3", "4", "Delete", "5" })
                Tap(page, digit);
            Assert.Equal("1235", screen.Pin);
            Tap(page, "Confirm");

            await Wait.Until(() => entered != null);
            Assert.Equal("1235", entered);
        }

        [Fact]
        public async Task A_confirmation_pin_that_differs_is_refused_and_cleared()
        {
            var (page, screen) = PinPage("1234");
            bool entered = false;
            screen.PinEntered += pin => entered = true;

            foreach (var digit in new[] { "9", "9" })
                Tap(page, digit);
            Tap(page, "Confirm");

            await Wait.Until(() => _alerts.Any());
            // Exactly one alert is raised, and it is an error.
            Assert.Equal("ShowError:InvalidPinPleaseTryAgain", Assert.Single(_alerts));
            // The PIN entry, named ttbPin, is cleared after the refusal.
            await Wait.Until(() => string.IsNullOrEmpty(page.FindByName<Entry>("ttbPin").Text));
            Assert.False(entered);
        }

        [Fact]
        public async Task Cancel_on_the_pass_and_fail_popups_only_closes_them()
        {
            // Runs the same steps for the Pass popup and the Fail popup, each recognised by its
            // result button.
            foreach (var (popup, result) in new (Rg.Plugins.Popup.Pages.PopupPage, string)[] { (new PassFormPopup(), "Pass"), (new FailFormPopup(), "Fail") })
            {
                var formCancelled = false;
                // An anonymous object supplies CancelCommand, so the test can see whether Cancel
                // reaches the bound command.
                popup.BindingContext = new { CancelCommand = new Command(() => formCancelled = true) };
                MobileApp.Show(null);
                MobileApp.OnMain(() => PopupNavigation.Instance.PushAsync(popup));
                await Wait.Until(() => PopupNavigation.Instance.PopupStack.Contains(popup));
                Assert.Contains(Views(popup).OfType<Button>(), x => x.Text == result);

                Tap(popup, App.TranslationService.Translate("Cancel"));

                await Wait.Until(() => !PopupNavigation.Instance.PopupStack.Contains(popup));
                // Cancel removed the popup without running the bound CancelCommand.
                Assert.False(formCancelled);
            }
        }

        static object Fake(Type type)
        {
            // Calls Fake<type>.Create(null) by reflection; its result is a tuple whose first
            // element, read from Item1, is the fake service.
            var created = typeof(Fake<>).MakeGenericType(type).GetMethod("Create").Invoke(null, new object[] { null });
            return created.GetType().GetField("Item1").GetValue(created);
        }

        /// <summary>The page the classic navigation shows in a modal, once it shows.</summary>
        static async Task<TPage> Modal<TPage>(NavigationPage main) where TPage : Page
        {
            // The page shows inside a CustomNavigationPage at the top of the modal stack.
            await Wait.Until(() => main.Navigation.ModalStack.LastOrDefault() is Controls.CustomNavigationPage shown && shown.CurrentPage is TPage);
            return (TPage)((Controls.CustomNavigationPage)main.Navigation.ModalStack.Last()).CurrentPage;
        }

        /// <summary>
        /// The classic layout's container (App.RegisterViews(false)), with the services App() adds
        /// itself played by fakes; the default layout's is put back afterwards.
        /// </summary>
        static async Task Classic(Func<NavigationPage, Task> test)
        {
            var services = ApplicationInitializer.ServiceCollection;
            foreach (var type in new[]
            {
                typeof(TESSALink.ViewModels.Services.IExceptionHandlerService), typeof(TESSALink.ViewModels.Services.ILoadingService), typeof(Ignite.Services.IGeolocationService),
                typeof(ITranslationService), typeof(TESSALink.Domain.IFileReplicationDomainService), typeof(Ignite.Synchronization.Client.IClientSynchronizationDomainService),
                typeof(TESSALink.ViewModels.Services.ILoginService), typeof(IHttpRepository), typeof(TESSALink.ViewModels.Services.ITestBenchService),
                typeof(TESSALink.ViewModels.Services.IAttachmentService), typeof(TESSALink.ViewModels.Services.IImageEditorService),
                typeof(TESSALink.ViewModels.Services.IPhotoCaptureService), typeof(TESSALink.ViewModels.Services.INotificationService)
            })
            {
                // A fake is added only when the type has no registration yet, so running Classic
                // again keeps the first registrations and adds no duplicates.
                if (!services.Any(x => x.ServiceType == type))
                    services.AddSingleton(type, Fake(type));
            }

            if (!services.Any(x => x.ServiceType == typeof(TESSALink.ViewModels.Assets.Modals.SaveAndFillForm.ISaveAndFillFormViewModel)))
                services.AddSingleton<TESSALink.ViewModels.Assets.Modals.SaveAndFillForm.ISaveAndFillFormViewModel, TESSALink.ViewModels.Assets.Modals.SaveAndFillForm.SaveAndFillFormViewModel>();
            if (!services.Any(x => x.ServiceType == typeof(Microsoft.Extensions.Options.IOptions<TESSALink.ViewModels.ClientAppOptions>)))
                services.AddSingleton(Microsoft.Extensions.Options.Options.Create(new TESSALink.ViewModels.ClientAppOptions { GetLatestCertApiURL = "https://127.0.0.1:5443/api/tenant/{0}/cert/pdf" }));

            var main = MobileApp.Show(null);
            try
            {
                // RegisterViews(false) builds the classic container on the main thread;
                // RegisterViews(true) in finally restores the default layout's container for the
                // other tests in the collection.
                MobileApp.OnMain(() => App.RegisterViews(false));
                // The static current view model is cleared, so a screen left by an earlier test
                // cannot pass for the one a test navigates to.
                TESSALink.ViewModels.MainContents.MainContentsViewModel.CurrentViewModel = null;
                await test(main);
            }
            finally
            {
                MobileApp.OnMain(() => App.RegisterViews(true));
            }
        }

        static T Resolve<T>()
        {
            object resolved = null;
            // GetService returns null for a type with no registration, so Resolve then gives null.
            MobileApp.OnMain(() => resolved = App.ServiceProvider.GetService(typeof(T)));
            return (T)resolved;
        }

        [Fact]
        public Task The_classic_menu_pages_open_under_the_keys_the_code_navigates_to() => Classic(async main =>
        {
            // The menu casts them to these (their domain services are the app's, not registered here).
            Assert.Equal(typeof(ImportViewModel), ApplicationInitializer.ServiceCollection.Last(x => x.ServiceType == typeof(IImportViewModel)).ImplementationType);
            Assert.IsType<FracLogViewModel>(Resolve<IFracLogViewModel>());

            // Maps each navigation key to the page type it must open.
            var pages = new Dictionary<string, Type>
            {
                ["LocationTreeView"] = typeof(Locations.LocationTreeView),
                ["LocationSelectionView"] = typeof(Controls.LocationSelectionView),
                ["CategorySelectionView"] = typeof(Controls.CategorySelectionView),
                ["FracLogView"] = typeof(FracLog.FracLogView),
                ["GenerateLabelView"] = typeof(Assets.GenerateLabelView),
                ["UnscheduledFormsView"] = typeof(Assets.UnscheduledFormsView),
                ["SaveAndFillFormView"] = typeof(Assets.SaveAndFillFormView)
            };
            foreach (var page in pages)
            {
                MobileApp.OnMain(() => App.NavigationService.NavigateModalAsync(page.Key, null));
                // Each page must show in a CustomNavigationPage on the modal stack, and the stack
                // is emptied before the next key, so the wait never sees the previous page.
                await Wait.Until(() => main.Navigation.ModalStack.LastOrDefault() is Controls.CustomNavigationPage shown && shown.CurrentPage.GetType() == page.Value);
                MobileApp.OnMain(() => main.Navigation.PopModalAsync());
                await Wait.Until(() => main.Navigation.ModalStack.Count == 0);
            }
        });

        [Fact]
        public Task An_asset_added_from_a_loaded_asset_list_goes_on_my_list() => Classic(async main =>
        {
            var contents = (TESSALink.ViewModels.MainContents.MainContentsViewModel)Resolve<TESSALink.ViewModels.MainContents.IMainContentsViewModel>();
            var lists = (TESSALink.ViewModels.AssetLists.MyAssetListsViewModel)Resolve<TESSALink.ViewModels.AssetLists.IMyAssetListsViewModel>();
            var asset = TESSALink.Model.Assets.Asset.CreateNew("tenant::t1").SetNumber("H-1005");

            // The key myAssetLists makes the asset-lists screen the current one.
            MobileApp.OnMain(() => contents.NavigationCommand.Execute("myAssetLists"));
            await Wait.Until(() => TESSALink.ViewModels.MainContents.MainContentsViewModel.CurrentViewModel == lists);
            MobileApp.OnMain(() => lists.AddAssetToMyListCommand.Execute(asset));

            // The asset-lists screen adds to MainContents' My List, so the two screens share one
            // list.
            Assert.Contains(asset, contents.MyAssetList);
        });

        [Fact]
        public Task Asset_details_for_a_new_asset_open_in_the_signed_in_tenant() => Classic(async main =>
        {
            var contents = (TESSALink.ViewModels.MainContents.MainContentsViewModel)Resolve<TESSALink.ViewModels.MainContents.IMainContentsViewModel>();
            var user = (TESSALink.ViewModels.CurrentUser)App.CurrentUser;
            var tenant = user.TenantId;
            // The current user is shared, so the tenant is changed here and restored in finally.
            user.TenantId = "tenant::t1";
            try
            {
                MobileApp.OnMain(() => contents.NavigationCommand.Execute("assetDetails"));

                await Wait.Until(() => TESSALink.ViewModels.MainContents.MainContentsViewModel.CurrentViewModel is TESSALink.ViewModels.Assets.AssetDetails.AssetDetailViewModel);
                var details = (TESSALink.ViewModels.Assets.AssetDetails.AssetDetailViewModel)TESSALink.ViewModels.MainContents.MainContentsViewModel.CurrentViewModel;
                Assert.True(details.IsNew);
                // The new asset's context is the signed-in tenant.
                Assert.Equal("tenant::t1", details.Context.Id);
            }
            finally
            {
                user.TenantId = tenant;
            }
        });

        [Fact]
        public Task Latest_certificate_sends_the_ids_of_the_assets_on_my_list() => Classic(async main =>
        {
            var contents = (TESSALink.ViewModels.MainContents.MainContentsViewModel)Resolve<TESSALink.ViewModels.MainContents.IMainContentsViewModel>();
            // The registered IHttpRepository is the fake itself, so its recorded calls can be read
            // back.
            var http = (Fake<IHttpRepository>)(object)Resolve<IHttpRepository>();
            // The theme service answers GetCurrent with the tenant's default theme; other calls
            // get null.
            MobileApp.Domain.Set(Fake<TESSALink.Domain.Themes.IThemeDomainService>.Create((name, args) => name == "GetCurrent" ? TESSALink.Model.Themes.Theme.CreateDefault("tenant::t1") : null).Service);
            // Offline, My List holds the asset projections the local search returns.
            var onMyList = Newtonsoft.Json.JsonConvert.DeserializeObject<TESSALink.Model.Assets.AssetProjection>("{\"id\":\"asset::hose-0001\",\"type\":\"asset\"}",
                new Newtonsoft.Json.JsonSerializerSettings { ConstructorHandling = Newtonsoft.Json.ConstructorHandling.AllowNonPublicDefaultConstructor });
            MobileApp.OnMain(() => contents.MyAssetList.Add(onMyList));

            MobileApp.OnMain(() => contents.NavigationCommand.Execute("getlatestcert"));

            await Wait.Until(() => http.CallsTo("Post").Any());
            var post = http.CallsTo("Post").Single();
            // The first Post argument is the options URL with the tenant id in place of {0}; the
            // third is the ids of the assets on My List.
            Assert.Equal($"https://127.0.0.1:5443/api/tenant/{App.CurrentUser.TenantId}/cert/pdf", post.Args[0]);
            Assert.Equal(new[] { "asset::hose-0001" }, (string[])post.Args[2]);
            // The fake server's empty answer: no certificate.
            await MobileApp.AcknowledgeAlert();
        });

        [Fact]
        public Task The_synchronize_button_is_enabled_while_no_synchronization_runs() => Classic(async main =>
        {
            var screen = Resolve<TESSALink.ViewModels.Settings.ISynchronizeViewModel>();
            Settings.SynchronizeView page = null;
            // The view is built directly around the resolved screen, on the main thread.
            MobileApp.OnMain(() => page = new Settings.SynchronizeView { BindingContext = screen });

            Assert.True(Views(page).OfType<Button>().Single(x => x.Text == "Synchronize").IsEnabled);
            // Gives the async lambda an await.
            await Task.CompletedTask;
        });

        [Fact]
        public void The_classic_form_messages_are_in_the_shipped_english()
        {
            var english = new TESSALink.ViewModels.Services.Translations.TranslationService
            {
                AssemblyWithTranslationFiles = typeof(App).Assembly,
                ResourceFileNamePattern = "PribeVio.TESSALink.Mobile.Services.Translations.{0}.json",
                LocalCulture = "en-US"
            };
            // Loads the en-US resource from the app assembly, found by the pattern with the
            // culture in place of {0}.
            english.LoadTranslationFile();

            Assert.Equal("All required fields need to be filled out before the form can be completed", english.Translate("AllrequiredfieldsneedtofilledoutbeforetheFormcanbecompleted"));
            Assert.Equal("Are you sure you want to change the form status to", english.Translate("AreYouSureYouWantToChangeTheFormStatusTo"));
            // The mass question is a format string, filled here with a form name and a status;
            // both must appear in the result.
            string massQuestion = string.Format(english.Translate("YouAreAboutToChangeTheFormStatusToForTheSelectedAssetsAreYouSureYouWantToContinue"), "Visual Inspection", "Pass");
            Assert.Contains("Visual Inspection", massQuestion);
            Assert.Contains("Pass", massQuestion);
        }

        [Fact]
        public async Task A_lookup_closes_before_its_choice_opens_a_dialog_of_its_own()
        {
            MobileApp.Show(null);
            var lookup = new PartNumberLookupViewModel();
            lookup.ListData = new System.Collections.ObjectModel.ObservableCollection<IdNameValueObject> { IdNameValueObject.CreateNew("assetTemplate::1", "HP-200-10") };
            // FilteredListData is filled from ListData, so both hold the one part number.
            lookup.FilteredListData = new System.Collections.ObjectModel.ObservableCollection<IdNameValueObject>(lookup.ListData);
            var popup = new PartNumberPopup { BindingContext = lookup };
            bool? openWhenChosen = null;
            // Records whether the popup is still on the popup stack at the moment the choice is
            // raised.
            popup.OnAssetTemplateSelected += id => openWhenChosen = PopupNavigation.Instance.PopupStack.Contains(popup);
            MobileApp.OnMain(() => PopupNavigation.Instance.PushAsync(popup));
            await Wait.Until(() => PopupNavigation.Instance.PopupStack.Contains(popup));

            var list = Views(popup).OfType<ListView>().Single();
            // Taps the first row, which holds the only part number.
            MobileApp.OnMain(() => list.NotifyRowTapped(0, 0, null));

            await Wait.Until(() => openWhenChosen != null);
            // False: the popup was closed before the choice was raised.
            Assert.False(openWhenChosen);
        }
    }
}

/*
 * Exercises the mass-action modals opened from the asset list and several list filters. Each view
 * model is built directly from fakes registered in a ServiceProxy, plus the Fakes helpers for the
 * user, alerts and translation. EditProperties, PassFailForm and CertMap are shared builders; the
 * other tests build their screen inline. Every fake answers calls by method name and records them,
 * so tests assert on what was called and with which arguments. When a command runs asynchronously,
 * the tests wait on those records. EditProperties assigns the static
 * MainContentsViewModel.AllTenants, which stays set after the test ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CertMap;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.ReorderContacts;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.ViewModels.Assets.MyAssetList;
using PribeVio.TESSALink.ViewModels.CertMap;
using PribeVio.TESSALink.ViewModels.Forms.FormList;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using Xunit;

namespace PribeVio.TESSALink.ViewModels.Tests
{
    /// <summary>
    /// The mass-action modals opened from the asset list (edit properties, workflows, reorder, transfer)
    /// and the filters of the cert map, the form list and my asset list.
    /// </summary>
    public class MassActionAndFilterTests
    {
        /// <summary>Edit asset properties over one asset owned by the user's tenant (the only owner listed).</summary>
        static EditAssetPropertiesViewModel EditProperties(List<string> alerts, INavigationService navigation, DateFormatPreference dateFormat = null)
        {
            // GetAll returns empty lists for locations, workflow templates and form templates.
            // GetPreferences returns preferences holding the optional date format, which the
            // date-format test supplies.
            var proxy = new ServiceProxy()
                .Add(Fake<ITenantDomainService>.Create().Service)
                .Add(Fake<ILocationDomainService>.Create((name, args) => name == "GetAll" ? new ILocation[0] : null).Service)
                .Add(Fake<IWorkflowTemplateDomainService>.Create((name, args) => name == "GetAll" ? new IWorkflowTemplate[0] : null).Service)
                .Add(Fake<IFormTemplateDomainService>.Create((name, args) => name == "GetAll" ? new IFormTemplate[0] : null).Service)
                .Add(Fake<IUserPreferencesDomainService>.Create((name, args) => name == "GetPreferences"
                    ? UserPreferences.CreateNew("tenant::t1", "user::1", null, "en-US", false, false, false, dateFormatPreference: dateFormat) : null).Service);
            // The asset's owner is the same tenant listed as the only entry in AllTenants just
            // below.
            var asset = Asset.CreateNew("tenant::t1");
            asset.OwnerId = "tenant::t1";
            MainContentsViewModel.AllTenants = new ObservableCollection<IdNameValueObject> { IdNameValueObject.CreateNew("tenant::t1", "Acme") };
            // The alerts fake is created with false and records every alert in the given list. The
            // cancel test reads that false answer as the user declining.
            return new EditAssetPropertiesViewModel(Fakes.User("create:asset"), Fakes.Alerts(false, alerts), Fake<ICurrentSessionService>.Create().Service, proxy,
                Fake<IExceptionHandlerService>.Create().Service, navigation, Fake<ILoadingService>.Create().Service, Fakes.Translation())
            {
                Assets = new ObservableCollection<IAssetProjection> { asset }
            };
        }

        [Fact]
        public async Task Declining_to_cancel_edit_asset_properties_keeps_the_tags_already_chosen()
        {
            var alerts = new List<string>();
            var (navigation, navigator) = Fake<INavigationService>.Create();
            var screen = EditProperties(alerts, navigation);
            await screen.Load();

            // With a tag chosen, cancel is expected to raise a yes/no question, which the fake
            // alerts answer with no.
            screen.SelectedTags = new ObservableCollection<TenantIdNameValueObject> { TenantIdNameValueObject.CreateNew("tag::1", "Lifting", "tenant::t1") };
            screen.CancelCommand.Execute(null);
            await Wait.Until(() => alerts.Any(x => x.StartsWith("ShowYesNoQuestion")));

            // Declining keeps the chosen tag, and no GoBack call is made.
            Assert.Single(screen.SelectedTags);
            Assert.Empty(navigator.CallsTo("GoBack"));
        }

        // Without the mend this passes only on the days whose day equals the month.
        [Fact]
        public async Task A_schedule_added_with_a_day_first_date_format_starts_today()
        {
            var culture = CultureInfo.CurrentCulture;
            // en-US reads dates month first, while the preference below is day first; the test
            // sets up this clash on purpose. The finally block restores the culture so later tests
            // see the original one.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var screen = EditProperties(new List<string>(), Fake<INavigationService>.Create().Service,
                    new DateFormatPreference { GeneralDateFormat = "dd/MM/yyyy", KendoDateFormat = "dd/MM/yyyy" });
                await screen.Load();

                screen.AddScheduleCommand.Execute(null);

                // The new schedule's start date must be today's UTC date, whatever the day and
                // month are.
                Assert.Equal(DateTime.UtcNow.Date, screen.AssetSchedules.Single().StartDate.Date);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task Continue_is_offered_once_the_in_progress_workflows_of_the_selected_assets_have_loaded()
        {
            var asset = Asset.CreateNew("tenant::t1");
            asset.Id = "asset::1";
            var template = WorkflowTemplate.CreateNew("tenant::t1", new[] { new WorkflowTemplateNode { Id = "visual" } }, "Hose Recertification", new string[0], null);
            // GetInProgressByAssetIds returns one in-progress workflow on the selected asset.
            var proxy = new ServiceProxy()
                .Add(Fake<IWorkflowDomainService>.Create((name, args) =>
                    name == "GetInProgressByAssetIds" ? new IWorkflow[] { Workflow.CreateNew("tenant::t1", template, asset) } : null).Service)
                .Add(Fake<IWorkflowTemplateDomainService>.Create((name, args) => name == "GetAll" ? new IWorkflowTemplate[0] : null).Service);
            var screen = new BeginContinueWorkflowViewModel(Fakes.User("update:workflow"), Fake<ICurrentSessionService>.Create().Service, proxy,
                Fake<IExceptionHandlerService>.Create().Service, Fake<INavigationService>.Create().Service, Fake<ILoadingService>.Create().Service)
            {
                Data = new ObservableCollection<IAssetProjection> { asset }
            };
            var continueOffered = false;
            // CanExecute is sampled on each CanExecuteChanged, so continueOffered holds the last
            // value raised. It ends true only if the command is re-evaluated after the workflows
            // arrive.
            screen.ContinueCommand.CanExecuteChanged += (sender, e) => continueOffered = screen.ContinueCommand.CanExecute(null);

            // Load is not awaited, so the test waits for Workflows to fill.
            screen.Load();
            await Wait.Until(() => screen.Workflows?.Count == 1);

            Assert.True(continueOffered);
        }

        [Fact]
        public async Task Reorder_contacts_are_loaded_page_by_page_until_a_short_page()
        {
            var requestedPages = new List<int?>();
            var contacts = Fake<IReorderContactDomainService>.Create((name, args) =>
            {
                if (name != "Search")
                    return null;
                var page = ((ISearchCriteria<ReorderContact>)args[1]).PageNumber;
                requestedPages.Add(page);
                // Page 1 returns 15 contacts and every later page 5. The screen is expected to ask
                // for page 2 after the 15 and to stop after the 5, ending with 15 + 5 = 20
                // contacts.
                return Enumerable.Range(0, page == 1 ? 15 : 5)
                    .Select(i => (IReorderContact)ReorderContact.CreateNew("tenant::t1", "Buyer", $"c{page}-{i}@example.com", "Pat", $"Contact {page}-{i}"))
                    .ToArray();
            }).Service;
            var screen = new ReorderViewModel(Fakes.User("create:reorder"), Fakes.Alerts(true), Fake<ICurrentSessionService>.Create().Service,
                new ServiceProxy().Add(contacts), Fake<IExceptionHandlerService>.Create().Service, Fake<INavigationService>.Create().Service,
                Fake<ILoadingService>.Create().Service, Fakes.Translation());

            await screen.GetData();

            Assert.Equal(new int?[] { 1, 2 }, requestedPages);
            Assert.Equal(20, screen.ReorderContacts.Count);
        }

        [Fact]
        public void Picking_an_owner_while_its_locations_cannot_be_loaded_reports_the_error()
        {
            var errors = new List<object>();
            // Search returns a task that has already failed, standing for locations that cannot be
            // loaded.
            var locations = Fake<ILocationDomainService>.Create((name, args) =>
                name == "Search" ? Task.FromException<ILocation[]>(new TESSALinkException("offline")) : null).Service;
            var screen = new TransferAssetViewModel(Fake<INavigationService>.Create().Service, Fakes.Alerts(true), Fakes.User("update:asset"),
                Fake<ICurrentSessionService>.Create().Service, new ServiceProxy().Add(locations),
                Fake<IExceptionHandlerService>.Create((name, args) => { errors.Add(args[0]); return null; }).Service,
                Fake<ILoadingService>.Create().Service, Fakes.Translation());

            // The assertions follow the setter with no wait. The failed search must therefore
            // reach the exception handler while the owner is being set, leaving Locations empty.
            screen.SelectedOwner = IdNameValueObject.CreateNew("tenant::t2", "Customer");

            Assert.IsType<TESSALinkException>(Assert.Single(errors));
            Assert.Empty(screen.Locations);
        }

        [Fact]
        public async Task Scrapping_after_a_failed_mass_form_reports_an_asset_that_cannot_be_updated_and_goes_back()
        {
            var errors = new List<object>();
            var asset = Asset.CreateNew("tenant::t1");
            // GetById returns the asset and Update fails, so the asset is found but cannot be
            // saved.
            var (screen, navigator) = await PassFailForm(asset,
                Fake<IAssetDomainService>.Create((name, args) =>
                    name == "GetById" ? asset : name == "Update" ? Task.FromException<IAsset>(new TESSALinkException("offline")) : null).Service,
                Fake<IExceptionHandlerService>.Create((name, args) => { errors.Add(args[0]); return null; }).Service);

            // The update failure is expected to be reported exactly once, and the screen still
            // goes back.
            screen.FailCommand.Execute(null);
            await Wait.Until(() => navigator.CallsTo("GoBack").Any());

            Assert.IsType<TESSALinkException>(Assert.Single(errors));
        }

        [Fact]
        public async Task Passing_a_mass_form_reports_the_mass_action_completed_as_complete_and_fail_do()
        {
            var (screen, navigator) = await PassFailForm(Asset.CreateNew("tenant::t1"));
            var completed = 0;
            // Counts MassActionCompleted raises; passing the form must raise it exactly once
            // before going back.
            screen.MassActionCompleted += () => completed++;

            screen.PassCommand.Execute(null);
            await Wait.Until(() => navigator.CallsTo("GoBack").Any());

            Assert.Equal(1, completed);
        }

        /// <summary>
        /// The fill form screen over one asset, loaded, with its one pass/fail template chosen.
        /// </summary>
        private static async Task<(FillFormViewModel Screen, Fake<INavigationService> Navigator)> PassFailForm(Asset asset, IAssetDomainService assets = null, IExceptionHandlerService errors = null)
        {
            // IsPassFail is set after creation, so the one template the screen loads is a
            // pass/fail one.
            var template = FormTemplate.CreateNew("tenant::t1", new FormTemplateSection[0], "formType::1", false, false, false, false, "Visual Inspection", null, null, null, false, false);
            template.IsPassFail = true;
            var proxy = new ServiceProxy()
                .Add(Fake<IFormTemplateDomainService>.Create((name, args) => name == "GetAll" ? new[] { template } : null).Service)
                .Add(Fake<IFormDomainService>.Create().Service);
            // The asset fake is registered only when given; the pass test builds the screen
            // without one.
            if (assets != null)
                proxy.Add(assets);
            var (navigation, navigator) = Fake<INavigationService>.Create();
            var screen = new FillFormViewModel(Fakes.User("update:asset"), Fakes.Alerts(true), Fake<ICurrentSessionService>.Create().Service, proxy,
                errors ?? Fake<IExceptionHandlerService>.Create().Service, Fake<ILoadingService>.Create().Service, navigation, Fakes.Translation())
            {
                Data = new ObservableCollection<IAssetProjection> { asset }
            };
            await screen.Load();
            // Load found exactly this one template, and Single would throw otherwise.
            screen.SelectedFormTemplate = screen.FormTemplates.Single();
            return (screen, navigator);
        }

        private static (CertMapViewModel Screen, Fake<ICertMapDomainService> Searches) CertMap()
        {
            // Search answers with an empty result, and every call is recorded for its arguments.
            var (certMap, searches) = Fake<ICertMapDomainService>.Create((name, args) =>
                name == "Search" ? new CertMapResult { CertMapItems = new CertMapItem[0] } : null);
            var screen = new CertMapViewModel(Fakes.User("read:asset"), Fakes.Alerts(true), Fake<IApplicationManager>.Create().Service,
                Fake<ICurrentSessionService>.Create().Service, new ServiceProxy().Add(certMap), Fake<IGeolocationService>.Create().Service,
                Fake<ILoadingService>.Create().Service, Fake<INavigationService>.Create().Service,
                Fake<IOwnerAndLocationSelectionViewModel>.Create().Service, Fake<IServiceProvider>.Create().Service,
                Fake<ISharingService>.Create().Service);
            return (screen, searches);
        }

        [Fact]
        public async Task The_UTI_status_filter_searches_by_asset_status_even_with_a_result_filter_set()
        {
            var (screen, searches) = CertMap();

            // Each filter set here is expected to trigger its own search, hence the wait for two.
            // The last search must still use the AssetStatus search type with UTI in argument 5,
            // even with the certified filter on.
            screen.CertifiedAssetStatusFilterCriteria = true;
            screen.UTIAssetStatusFilterCriteria = true;
            await Wait.Until(() => searches.CallsTo("Search").Count() == 2);

            var last = searches.CallsTo("Search").Last();
            Assert.Equal(CertMapSearchType.AssetStatus, last.Args[4]);
            Assert.Equal(new[] { "UTI" }, (string[])last.Args[5]);
        }

        [Fact]
        public async Task The_no_schedule_status_filter_is_sent_to_the_search()
        {
            var (screen, searches) = CertMap();

            screen.NoScheduleAssetStatusFilterCriteria = true;
            await Wait.Until(() => searches.CallsTo("Search").Any());

            // The no-schedule status is sent in argument 6 of the single search.
            Assert.Equal(new[] { "No schedule" }, (string[])searches.CallsTo("Search").Single().Args[6]);
        }

        [Fact]
        public async Task Searching_my_asset_list_by_number_and_status_keeps_both_filters()
        {
            // The first loading popup (the number filter's) takes a moment to show, as on a device.
            var shown = 0;
            // shown++ == 0 is true only on the first call, so only the first ShowLoadingPopup is
            // delayed by 100 ms. The wait below for two HideLoadingPopup calls lets both searches
            // finish.
            var (loading, popups) = Fake<ILoadingService>.Create((name, args) => name == "ShowLoadingPopup" && shown++ == 0 ? Task.Delay(100) : null);
            var screen = new MyAssetListViewModel(Fakes.Alerts(true), Fake<IApplicationManager>.Create().Service, Fake<IBarcodeReaderService>.Create().Service,
                Fake<ICurrentSessionService>.Create().Service, Fakes.User("read:asset"), new ServiceProxy(), Fake<IExceptionHandlerService>.Create().Service,
                Fake<IGeolocationService>.Create().Service, loading, Fakes.Translation());
            var assets = new[] { ("H-1", AssetStatusType.Active), ("H-2", AssetStatusType.OutOfService), ("P-1", AssetStatusType.OutOfService) }
                .Select(x => { var asset = Asset.CreateNew("tenant::t1"); asset.Number = x.Item1; asset.CurrentStatus = x.Item2; return asset; }).ToArray();
            // OriginalData holds the full list that the filters work from; Data starts with all
            // three assets.
            screen.OriginalData = new ObservableCollection<IAssetProjection>(assets);
            screen.Data = new ObservableCollection<Asset>(assets);
            screen.ModelSearchCriteria = "H-";
            screen.CurrentStatus = AssetStatusType.OutOfService;

            screen.SearchCommand.Execute(null);
            await Wait.Until(() => popups.CallsTo("HideLoadingPopup").Count() == 2);

            // Worked: the number filter H- keeps H-1 and H-2, and OutOfService keeps H-2 and P-1.
            // Only H-2 passes both filters.
            Assert.Equal(new[] { "H-2" }, screen.Data.Select(x => x.Number));
        }

        [Fact]
        public async Task Clearing_the_form_search_drops_the_completed_date_range_and_sub_locations()
        {
            var screen = new FormListViewModel(Fakes.User("read:form"), Fakes.Alerts(true), Fake<IBarcodeReaderService>.Create().Service,
                Fake<ICurrentSessionService>.Create().Service, new ServiceProxy(), Fake<IExceptionHandlerService>.Create().Service,
                Fake<IGeolocationService>.Create().Service, Fake<ILoadingService>.Create().Service,
                Fake<INotificationService>.Create().Service, Fakes.Translation());
            // A completed date range and the sub-location option are set so that clear has
            // something to reset.
            screen.FromCompletedDateSearchCriteria = new DateTime(2024, 1, 1);
            screen.ToCompletedDateSearchCriteria = new DateTime(2024, 1, 31);
            screen.IncludeSubLocationsSearchCriteria = true;

            // Clear is expected to null both completed dates and turn off sub-locations; the test
            // waits on the first change and then checks the other two.
            screen.ClearCommand.Execute(null);
            await Wait.Until(() => screen.FromCompletedDateSearchCriteria == null);

            Assert.Null(screen.ToCompletedDateSearchCriteria);
            Assert.False(screen.IncludeSubLocationsSearchCriteria);
        }
    }
}

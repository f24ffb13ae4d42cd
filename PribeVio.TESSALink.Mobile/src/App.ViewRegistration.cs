/*
 * Fills two shared registries: the service collection held by ApplicationInitializer, which
 * decides how each view and view model is built and how long it lives, and the static
 * NavigationService, which maps a string key to a page type. A boolean picks one screen set.
 * Entries common to both sets run first, the chosen set follows, and a single provider is then
 * built from the collection and published for the rest of the app. The BackgroundProcessingService
 * property holds the resolved service only after this method has run, so code that reads it
 * depends on this call.
 */
using Xamarin.Forms;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.ViewModels.CertMap;
using PribeVio.TESSALink.Mobile.CertMap;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.MainContents;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Assets.AssetList;
using PribeVio.TESSALink.Domain.Http;
using PribeVio.TESSALink.Mobile.BlankViewModels;
using PribeVio.TESSALink.Mobile.Login;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using PribeVio.TESSALink.ViewModels.Settings;
using PribeVio.TESSALink.ViewModels.About;
using PribeVio.TESSALink.ViewModels.Home;
using PribeVio.TESSALink.Mobile.About;
using PribeVio.TESSALink.Mobile.Assets;
using PribeVio.TESSALink.Mobile.Home;
using PribeVio.TESSALink.Mobile.Readers;
using PribeVio.TESSALink.Mobile.Tasks;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.ViewModels.Assets;
using PribeVio.TESSALink.ViewModels.Assets.AssetDetails;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.ViewModels.Assets.MyAssetList;
using PribeVio.TESSALink.ViewModels.Import;
using PribeVio.TESSALink.ViewModels.Locations.LocationDetails;
using PribeVio.TESSALink.ViewModels.Locations.LocationList;
using PribeVio.TESSALink.ViewModels.Locations.Modals;
using PribeVio.TESSALink.ViewModels.Readers;
using PribeVio.TESSALink.ViewModels.Tasks;
using PribeVio.TESSALink.Mobile.Forms;
using PribeVio.TESSALink.ViewModels.Forms.FormDetails;
using PribeVio.TESSALink.ViewModels.Forms.FormList;
using PribeVio.TESSALink.ViewModels.Forms.Modals;
using PribeVio.TESSALink.ViewModels.Forms;
using PribeVio.TESSALink.Mobile.Workflows;
using PribeVio.TESSALink.Mobile.Forms.Popups;
using PribeVio.TESSALink.ViewModels.Assets.Modals.CreateMultiple;
using PribeVio.TESSALink.ViewModels.AssetLists;
using PribeVio.TESSALink.Mobile.AssetLists;
using PribeVio.TESSALink.ViewModels.Workflows;
using PribeVio.TESSALink.ViewModels.Assets.Modals.SaveAndFillForm;
using PribeVio.TESSALink.ViewModels.Controls.CategorySelection;
using PribeVio.TESSALink.ViewModels.Controls.LocationSelection;
using PribeVio.TESSALink.ViewModels.Controls.AttachmentSelection;
using PribeVio.TESSALink.ViewModels.Controls.AttachmentPopup;
using PribeVio.TESSALink.ViewModels.Controls.UserSelection;
using PribeVio.TESSALink.Mobile.Settings;
using PribeVio.TESSALink.Mobile.Locations;
using PribeVio.TESSALink.Mobile.Import;
using PribeVio.TESSALink.Mobile.FracLog;
using PribeVio.TESSALink.ViewModels.FracLog;

namespace PribeVio.TESSALink.Mobile
{
    public partial class App : Application
    {
        /// <summary>
        /// Registers every screen and view model for the chosen layout, then builds the container.
        /// The container is built once at the end, so everything a screen needs has to be
        /// registered above that point. The two layouts never mix in one call. Preview mode
        /// registers the Views.* types, all transient. Standard mode uses the Mobile and ViewModels
        /// types with a mix of singleton and transient lifetimes.
        /// </summary>
        public static void RegisterViews(bool isInPreviewMode)
        {
            // Registered before the branch because both layouts need it, and the end of this
            // method resolves it in either mode.
            ApplicationInitializer.RegisterScopedType<IBackgroundProcessingService, BackgroundProcessingService>();
            // Configured in both modes, so the image editor can be reached from either layout.
            NavigationService.Configure(nameof(ImageEditorPage), typeof(ImageEditorPage));
            // The flag is read once here. True takes the Views.* set below, false takes the
            // interface-keyed set in the else branch, and both paths then fall through to the same
            // build step.
            if (isInPreviewMode)
            {
                // Only the preview layout gets a map navigation service and the HTTP login domain
                // service below. The standard branch registers neither.
                ApplicationInitializer.RegisterScopedType<IMapNavigationService, MapNavigationService>();
                
                // Transient, so each resolution builds a new LoginHttpDomainService with no state
                // kept between logins.
                ApplicationInitializer.ServiceCollection.AddTransient<ILoginDomainService, LoginHttpDomainService>();
                // In preview mode each view and its view model are registered as concrete
                // transient types. Every resolution gives a new page and a new view model, and
                // nothing is carried over when a screen is opened again.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.LoginOptionsView>();
                // Registered only under its own class, so the container returns it when asked for
                // LoginOptionsViewModel itself. A request by an interface it implements finds
                // nothing from this line.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.LoginOptionsViewModel>();
                // CreateProfileView has no view model registered beside it. The container can
                // build it only if it can resolve every parameter of the constructor it picks.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.CreateProfileView>();

                // Each view here is added as a concrete transient type, so asking the provider for
                // Views.LoginView twice gives two separate page objects.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.LoginView>();
                // This login view model is rebuilt on every resolution, while the standard branch
                // keeps ILoginViewModel as a singleton.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.LoginViewModel>();

                // This is Views.PinView. The standard branch configures an unqualified PinView
                // taken from the imported namespaces. Only one branch runs per call, so the two
                // never compete.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.PinView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.PinViewModel>();

                // The profile list view and its view model are paired only by sitting next to each
                // other; the container records no link between them.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.UserProfileListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.UserProfileListViewModel>();

                // SyncOptionsView has a view model but no navigation key, unlike most option views
                // in this branch. It can come from the container but not by name through
                // NavigationService.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SyncOptionsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SyncOptionsViewModel>();

                // The confirmation view model is transient, so each sync confirmation starts from
                // a newly built instance.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SyncConfirmationView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SyncConfirmationViewModel>();

                // The container entry here and the "SyncView" key set just below are independent.
                // Removing one leaves the other in place.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SyncView>();
                // Only a few preview screens are configured with NavigationService: the sync view
                // and the option views. The rest are registered in the container only.
                NavigationService.Configure(nameof(Views.SyncView), typeof(Views.SyncView));
                // Putting Configure between the view and its view model changes neither, because
                // the provider is built only after every registration of this branch.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SyncViewModel>();

                // The offline-data sync pair is separate from SyncView and gets no navigation key.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SyncOfflineDataView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SyncOfflineDataViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.LicenseAgreementView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.LicenseAgreementViewModel>();

                // Transient here, whereas the standard branch keeps IIdentitySelectorViewModel as
                // a singleton, so identity selector state behaves differently between the two
                // layouts.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.IdentitySelectorView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.IdentitySelectorViewModel>();

                // Both a master-detail pair and a shell pair are registered. Registering both does
                // not choose between them; that is left to whichever code resolves one.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MasterDetailView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MasterDetailViewModel>();             

                // MenuViewModel has no matching view entry in this list.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MenuViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.ShellView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.ShellViewModel>();             

                ApplicationInitializer.ServiceCollection.AddTransient<Views.HomeView>();
                // Unlike the standard branch, where IHomeViewModel is a singleton, this home view
                // model is rebuilt on every resolution.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.HomeViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AboutView>();
                // The standard branch keeps IAboutViewModel as a singleton. Here each resolution
                // gives a new instance.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AboutViewModel>();

                // HomeOptionsView has neither a view model nor a navigation key, unlike the asset
                // option views below.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.HomeOptionsView>();

                // These unqualified names resolve through the file's using directives rather than
                // the Views namespace. A type of the same name in two imported namespaces would
                // make the line ambiguous and stop it compiling.
                ApplicationInitializer.ServiceCollection.AddTransient<AttachmentDetails>();
                ApplicationInitializer.ServiceCollection.AddTransient<AttachmentDetailsViewModel>();

                // The Components prefix picks the view by namespace, while its view model beside
                // it is left unqualified.
                ApplicationInitializer.ServiceCollection.AddTransient<Components.AttachmentList>();
                ApplicationInitializer.ServiceCollection.AddTransient<AttachmentListViewModel>();

                // The attachment search pair is also unqualified and comes from the imported
                // namespaces.
                ApplicationInitializer.ServiceCollection.AddTransient<AttachmentSearch>();
                ApplicationInitializer.ServiceCollection.AddTransient<AttachmentSearchViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetCloneView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetCloneViewModel>();
             

                // Asset search is split into three separately registered parts: the search view,
                // the search-type view and the options view.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetSearchView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetSearchViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetSearchTypeView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetSearchTypeViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetSearchOptionsView>();
                // The option view is configured for navigation by name but has no view model
                // registered next to it, unlike most pairs here.
                NavigationService.Configure(nameof(Views.AssetSearchOptionsView), typeof(Views.AssetSearchOptionsView));

                // Transient here but a singleton IAssetListViewModel in the standard branch, so in
                // preview the list state lasts only as long as one resolved instance.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetListViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetListOptionsView>();
                // The key is "AssetListOptionsView". Unlike most option views here, this one also
                // has a view model, registered on the next line.
                NavigationService.Configure(nameof(Views.AssetListOptionsView), typeof(Views.AssetListOptionsView));
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetListOptionsViewModel>();

                // The asset details view model is transient in both branches, so the standard
                // branch's IAssetDetailViewModel and this one both start fresh per resolution.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetDetailsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetDetailsViewModel>();

                // The attribute list, details and search views each get their own transient view
                // model, and none of them has a navigation key.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetAttributeListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetAttributeListViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetAttributeDetailsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetAttributeDetailsViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetAttributeSearchView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetAttributeSearchViewModel>();

                // The chip id list pair is container-only, with no navigation key.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetChipIdListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetChipIdListViewModel>();

                // Of the asset form screens from here down, only the two option views get
                // navigation keys. The list, registry, details, complete, pass/fail and
                // field-attachment views are container-only.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormListViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormRegistryView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormRegistryViewModel>();

                // No view model is registered for this options view. The same holds for
                // AssetFormDetailsOptionsView below.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormListOptionsView>();
                NavigationService.Configure(nameof(Views.AssetFormListOptionsView), typeof(Views.AssetFormListOptionsView));

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormDetailsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormDetailsViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormDetailsOptionsView>();
                NavigationService.Configure(nameof(Views.AssetFormDetailsOptionsView), typeof(Views.AssetFormDetailsOptionsView));

                // The complete and pass/fail views are separate pairs, and each resolution of
                // either gets its own view model.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormDetailsCompleteView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormDetailsCompleteViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormDetailsPassFailView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormDetailsPassFailViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormFieldAttachmentListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetFormFieldAttachmentListViewModel>();

                // The tag list pair is container-only, like most pairs in this branch.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetTagListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetTagListViewModel>();

                // The template list view model is transient in both branches; the standard branch
                // also uses AddTransient for IAssetTemplateListViewModel.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetTemplateListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetTemplateListViewModel>();

                // Transient here, while the standard branch keeps IWorkflowDetailViewModel as a
                // singleton.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetWorkflowDetailsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetWorkflowDetailsViewModel>();

                // The create-asset pair is registered without a navigation key.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.CreateAssetView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.CreateAssetViewModel>();

                // The reorder view and view model are matched only by position. Renaming one does
                // not affect the other's registration.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.CreateReorderView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.CreateReoderViewModel>();

                // The loading view model is resolved through its interface. The view itself is
                // registered as a concrete type.
                ApplicationInitializer.ServiceCollection.AddTransient<ViewModels.ILoadingViewModel, ViewModels.LoadingViewModel>();
                // Asked for by its concrete type, unlike its view model, which the container finds
                // only through ILoadingViewModel.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.LoadingView>();             

                // FieldDetails is unqualified, so it comes from whichever imported namespace
                // declares it.
                ApplicationInitializer.ServiceCollection.AddTransient<FieldDetails>();
                // The menu item component and FieldDetails are registered without view models, so
                // the container can build them on their own.
                ApplicationInitializer.ServiceCollection.AddTransient<Components.MenuItem>();

                // Job list and job details are two independent transient pairs.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.JobListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.JobListViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.JobDetailsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.JobDetailsViewModel>();

                // Task list and details are transient here, while the standard branch keeps its
                // task view models as singletons.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.TaskListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.TaskListViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.TaskDetailsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.TaskDetailsViewModel>();              

                // The asset registry view and its view model are registered without a navigation
                // key; only its options view below gets one.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetRegistryView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetRegistryViewModel>();

                // This options view gets both a key and a view model, the same arrangement as the
                // asset list options view above.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetRegistryOptionsView>();
                NavigationService.Configure(nameof(Views.AssetRegistryOptionsView), typeof(Views.AssetRegistryOptionsView));
                ApplicationInitializer.ServiceCollection.AddTransient<Views.AssetRegistryOptionsViewModel>();

                // The find-asset pair is container-only.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.FindAssetView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.FindAssetViewModel>();

                // Transient here, while the standard branch keeps ISettingsViewModel as a
                // singleton.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SettingsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.SettingsViewModel>();

                // The reader settings pair is separate from the general settings pair above.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.ReaderSettingsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.ReaderSettingsViewModel>();

                // Batch creation and the batch list are two independent pairs.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.CreateBatchView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.CreateBatchViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.BatchListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.BatchListViewModel>();

                // The key is "BatchListOptionsView". No view model is registered for it.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.BatchListOptionsView>();
                NavigationService.Configure(nameof(Views.BatchListOptionsView), typeof(Views.BatchListOptionsView));

                // The hose timer screens form three container-only pairs: connection, connection
                // list and search.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.HoseSTSTimerConnectionView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.HoseSTSTimerConnectionViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.HoseSTSTimerConnectionListView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.HoseSTSTimerConnectionListViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.HoseSTSTimerSearchView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.HoseSTSTimerSearchViewModel>();

                // The recycle pair is container-only.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.RFIDRecycleView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.RFIDRecycleViewModel>();

                // The mass action screens live in their own Views.MassActions namespace. Their
                // simple names must stay distinct from other Views types only where nameof keys
                // are used for navigation.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AddBarcodeView>();
                // Each mass action is its own transient pair, so two mass actions opened one after
                // the other never share a view model.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AddBarcodeViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AddChipIdView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AddChipIdViewModel>();

                // The attachment and tag mass actions are registered under their own type names,
                // separate from the attachment components above.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListAddAttachmentView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListAddAttachmentViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListAddTagView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListAddTagViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListRemoveChipIDsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListRemoveChipIDsViewModel>();

                // The status, GPS and owner/location mass actions are also container-only, without
                // navigation keys.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListSetStatusView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListSetStatusViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListUpdateGPSView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.AssetListUpdateGPSViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.BeginContinueWorkflowView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.BeginContinueWorkflowViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.ChangeOwnerLocationView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.ChangeOwnerLocationViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.RemoveBarcodeView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.MassActions.RemoveBarcodeViewModel>();

                // The Views.Shared types sit in their own namespace. Views.Shared.FillFormView is
                // a different class from the FillFormView that the standard branch configures, and
                // it gets no key here.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.Shared.AddScheduleView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.Shared.AddScheduleViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.Shared.AssetCheckInOutView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.Shared.AssetCheckInOutViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.Shared.AssetNumberGenerationView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.Shared.AssetNumberGenerationViewModel>();

                // Because this FillFormView is qualified, it does not clash with the unqualified
                // FillFormView imported by the using directives.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.Shared.FillFormView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.Shared.FillFormViewModel>();
                
                // The Views.FracLog screens are six container-only pairs, while the standard
                // branch registers a single IFracLogViewModel for its FracLogView.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.CreateWorkOrderView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.CreateWorkOrderViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.DashboardView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.DashboardViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.PalletDetailsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.PalletDetailsViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.SupervisorView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.SupervisorViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.WorkOrderDetailsView>();
                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.WorkOrderDetailsViewModel>();

                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.WorkOrderSearchView>();
                // This is the last preview registration. From here control skips the else branch
                // and reaches the build step.
                ApplicationInitializer.ServiceCollection.AddTransient<Views.FracLog.WorkOrderSearchViewModel>();
            }
            else
            {
                // In the standard layout the home view is configured before everything else. The
                // order of Configure calls has no effect on the keys themselves.
                NavigationService.Configure(nameof(HomeView), typeof(HomeView));

                // Singleton view models keep one instance, and so one state, for the whole life of
                // the container. A screen opened again gets back the same view model with whatever
                // it last held.
                ApplicationInitializer.RegisterSingletonType<IMainWindowViewModel, MainWindowViewModel>();
                // Singleton: every resolution of IAboutViewModel returns the same instance for the
                // life of the provider.
                ApplicationInitializer.RegisterSingletonType<IAboutViewModel, AboutViewModel>();
                // The home view model is a singleton here, so returning to HomeView finds the same
                // view model.
                ApplicationInitializer.RegisterSingletonType<IHomeViewModel, HomeViewModel>();
                // One readers view model is shared by every screen that resolves
                // IReadersViewModel.
                ApplicationInitializer.RegisterSingletonType<IReadersViewModel, ReadersViewModel>();

                // Transient entries in this list, such as the template list, asset detail, form
                // detail and location detail, give a new view model on each resolution. This keeps
                // the details of one item from carrying over to the next.
                ApplicationInitializer.ServiceCollection.AddTransient<IAssetTemplateListViewModel, AssetTemplateListViewModel>();
                // The asset list is a singleton while the asset detail on the next line is
                // transient, so the list keeps one instance across visits and each detail gets its
                // own.
                ApplicationInitializer.RegisterSingletonType<IAssetListViewModel, AssetListViewModel>();
                ApplicationInitializer.ServiceCollection.AddTransient<IAssetDetailViewModel, AssetDetailViewModel>();
                // The my-assets list is a singleton, like the full asset list above.
                ApplicationInitializer.RegisterSingletonType<IMyAssetListViewModel, MyAssetListViewModel>();
                // The three task view models are each a singleton, so each task screen sees one
                // shared instance.
                ApplicationInitializer.RegisterSingletonType<ITasksViewModel, TasksViewModel>();
                ApplicationInitializer.RegisterSingletonType<IMyTasksViewModel, MyTasksViewModel>();
                ApplicationInitializer.RegisterSingletonType<IAllTasksViewModel, AllTasksViewModel>();
                // The transfer, template, attachment and property editing view models are
                // singletons. A second opening of the same screen finds the state the first one
                // left.
                ApplicationInitializer.RegisterSingletonType<ITransferAssetViewModel, TransferAssetViewModel>();
                ApplicationInitializer.RegisterSingletonType<IApplyAssetTemplateViewModel, ApplyAssetTemplateViewModel>();
                ApplicationInitializer.RegisterSingletonType<IApplyAttachmentsViewModel, ApplyAttachmentsViewModel>();
                ApplicationInitializer.RegisterSingletonType<IEditAssetPropertiesViewModel, EditAssetPropertiesViewModel>();
                ApplicationInitializer.RegisterSingletonType<IFormListViewModel, FormListViewModel>();
                // The form detail view model is transient, while the form list above is a
                // singleton. The list persists, and each form detail starts fresh.
                ApplicationInitializer.ServiceCollection.AddTransient<IFormDetailViewModel, FormDetailViewModel>();
                ApplicationInitializer.RegisterSingletonType<ISignatureViewModel, SignatureViewModel>();
                // The workflow detail stays a singleton, unlike the asset, form and location
                // detail view models, which are transient.
                ApplicationInitializer.RegisterSingletonType<IWorkflowDetailViewModel, WorkflowDetailViewModel>();
                ApplicationInitializer.RegisterSingletonType<IChangeOrderAndPoNumberViewModel, ChangeOrderAndPoNumberViewModel>();
                // A singleton, so any two resolutions of IFillFormViewModel share one instance and
                // its state.
                ApplicationInitializer.RegisterSingletonType<IFillFormViewModel, FillFormViewModel>();
                // Create-multiple is a singleton, so its entries stay in the one instance between
                // openings.
                ApplicationInitializer.RegisterSingletonType<ICreateMultipleViewModel, CreateMultipleViewModel>();
                // The category, location, attachment and attachment popup selection view models
                // are singletons, so every screen that resolves one shares the same selection
                // instance.
                ApplicationInitializer.RegisterSingletonType<ICategorySelectionViewModel, CategorySelectionViewModel>();
                ApplicationInitializer.RegisterSingletonType<ILocationSelectionViewModel, LocationSelectionViewModel>();
                ApplicationInitializer.RegisterSingletonType<IAttachmentSelectionViewModel, AttachmentSelectionViewModel>();
                ApplicationInitializer.RegisterSingletonType<IAttachmentPopupViewModel, AttachmentPopupViewModel>();
                // Singleton login view model, unlike the transient one in the preview branch.
                ApplicationInitializer.RegisterSingletonType<ILoginViewModel, LoginViewModel>();
                ApplicationInitializer.RegisterSingletonType<IReorderViewModel, ReorderViewModel>();
                // Registered through the collection directly rather than through
                // RegisterSingletonType. The lifetime is still singleton.
                ApplicationInitializer.ServiceCollection.AddSingleton<ISynchronizeViewModel,SynchronizeViewModel>();
                // The settings view model is a singleton and shares its instance with every
                // settings page that resolves it.
                ApplicationInitializer.RegisterSingletonType<ISettingsViewModel, SettingsViewModel>();

                // The main contents page is itself a singleton, so the same page instance is
                // handed out each time it is resolved.
                ApplicationInitializer.ServiceCollection.AddSingleton<MainContentsView>();
                // Both the main contents page and its view model are singletons. In this branch
                // MainContentsView is the one page built by the container, and it gets no
                // navigation key.
                ApplicationInitializer.RegisterSingletonType<IMainContentsViewModel, MainContentsViewModel>();
                // The import page's view model: the menu's NavigateToImport casts it to ImportViewModel.
                ApplicationInitializer.RegisterSingletonType<IImportViewModel, ImportViewModel>();
                // The asset-lists and my-asset-lists view models are singletons, matching their
                // list counterparts above.
                ApplicationInitializer.RegisterSingletonType<IAssetListsViewModel, AssetListsViewModel>();
                ApplicationInitializer.RegisterSingletonType<IMyAssetListsViewModel, MyAssetListsViewModel>();
                // The location list is a singleton and the location detail on the next line is
                // transient, the same split as assets and forms.
                ApplicationInitializer.RegisterSingletonType<ILocationListViewModel, LocationListViewModel>();
                ApplicationInitializer.ServiceCollection.AddTransient<ILocationDetailViewModel, LocationDetailViewModel>();
                // The clone view model is a singleton, so repeated clone screens share one
                // instance.
                ApplicationInitializer.RegisterSingletonType<ICloneViewModel, CloneViewModel>();
                // The report template list view model is transient, so each resolution builds it
                // anew.
                ApplicationInitializer.ServiceCollection.AddTransient<IReportTemplateListViewModel, ReportTemplateListViewModel>();
                // The busy, profile, EULA and PIN view models are transient, so each use starts
                // with fresh state.
                ApplicationInitializer.ServiceCollection.AddTransient<IBusyViewModel, BusyViewModel>();
                // The user profile view model is transient, so each profile screen gets a new
                // instance.
                ApplicationInitializer.ServiceCollection.AddTransient<IUserProfileViewModel, UserProfileViewModel>();
                ApplicationInitializer.ServiceCollection.AddTransient<IEulaViewModel, EulaViewModel>();
                // The identity selector view model is a singleton, while its neighbours PIN and
                // EULA are transient.
                ApplicationInitializer.RegisterSingletonType<IIdentitySelectorViewModel, IdentitySelectorViewModel>();
                // PIN entry is transient, so an entry from one use is not seen by the next.
                ApplicationInitializer.ServiceCollection.AddTransient<IPinViewModel, PinViewModel>();
                // The begin/continue workflow view model is transient, unlike the workflow detail
                // singleton above.
                ApplicationInitializer.ServiceCollection.AddTransient<IBeginContinueWorkflowViewModel, BeginContinueWorkflowViewModel>();
                // From here to the end of the list every entry is a singleton: unscheduled forms,
                // location tree, check-in/out, user selection, cert map, owner/location selection,
                // frac log and label generation.
                ApplicationInitializer.RegisterSingletonType<IUnscheduledFormsViewModel, UnscheduledFormsViewModel>();
                ApplicationInitializer.RegisterSingletonType<ILocationTreeViewModel, LocationTreeViewModel>();
                ApplicationInitializer.RegisterSingletonType<ICheckInOutViewModel, CheckInOutViewModel>();
                ApplicationInitializer.RegisterSingletonType<IUserSelectionViewModel, UserSelectionViewModel>();
                ApplicationInitializer.RegisterSingletonType<ICertMapViewModel, CertMapViewModel>();
                ApplicationInitializer.RegisterSingletonType<IOwnerAndLocationSelectionViewModel, OwnerAndLocationSelectionViewModel>();
                ApplicationInitializer.RegisterSingletonType<IFracLogViewModel, FracLogViewModel>();
                ApplicationInitializer.RegisterSingletonType<IGenerateLabelViewModel, GenerateLabelViewModel>();

                // Navigation keys come from nameof, which yields only the simple type name. A view
                // is reached by that name alone, so two screens with the same simple name in
                // different namespaces would get the same key.
                NavigationService.Configure(nameof(AboutView), typeof(AboutView));
                // nameof is evaluated at compile time, so this stores the key "AboutView" with
                // typeof(AboutView). Renaming the class changes the key with it.
                NavigationService.Configure(nameof(AssetTemplateListView), typeof(AssetTemplateListView));
                NavigationService.Configure(nameof(AssetListView), typeof(AssetListView));
                NavigationService.Configure(nameof(MyAssetListView), typeof(MyAssetListView));
                // The key "AssetDetailView" maps to a page whose view model,
                // IAssetDetailViewModel, is transient.
                NavigationService.Configure(nameof(AssetDetailView), typeof(AssetDetailView));
                // "ReadersView" maps to the readers page, whose view model is a singleton.
                NavigationService.Configure(nameof(ReadersView), typeof(ReadersView));
                NavigationService.Configure(nameof(TransferAssetView), typeof(TransferAssetView));
                NavigationService.Configure(nameof(AllTasksView), typeof(AllTasksView));
                NavigationService.Configure(nameof(MyTasksView), typeof(MyTasksView));
                NavigationService.Configure(nameof(FormListView), typeof(FormListView));
                // "FormDetailView" is the form detail page, paired with the transient
                // IFormDetailViewModel.
                NavigationService.Configure(nameof(FormDetailView), typeof(FormDetailView));
                NavigationService.Configure(nameof(WorkflowDetailView), typeof(WorkflowDetailView));
                NavigationService.Configure(nameof(ApplyAssetTemplateView), typeof(ApplyAssetTemplateView));
                NavigationService.Configure(nameof(ApplyAttachmentView), typeof(ApplyAttachmentView));
                NavigationService.Configure(nameof(EditAssetPropertiesView), typeof(EditAssetPropertiesView));
                // This FillFormView is the unqualified type from the imported namespaces, not
                // Views.Shared.FillFormView from the preview branch.
                NavigationService.Configure(nameof(FillFormView), typeof(FillFormView));
                NavigationService.Configure(nameof(ChangeOrderAndPoNumberView), typeof(ChangeOrderAndPoNumberView));
                // The type argument is namespace-qualified, but the key is still just
                // "SynchronizeView", because nameof drops the namespace.
                NavigationService.Configure(nameof(SynchronizeView), typeof(Mobile.Settings.SynchronizeView));
                // "SettingsView" is keyed separately from "SynchronizeView" above, though both
                // classes sit in the Settings area.
                NavigationService.Configure(nameof(SettingsView), typeof(SettingsView));
                NavigationService.Configure(nameof(ReorderView), typeof(ReorderView));
                NavigationService.Configure(nameof(SignatureView), typeof(SignatureView));
                // The key is "AttachmentPopup", the simple name without the Popups prefix.
                NavigationService.Configure(nameof(Popups.AttachmentPopup), typeof(Popups.AttachmentPopup));
                // The attachment selection page maps to a singleton view model shared with the
                // attachment popup's neighbours.
                NavigationService.Configure(nameof(AttachmentSelectionView), typeof(AttachmentSelectionView));
                NavigationService.Configure(nameof(UserProfileView), typeof(UserProfileView));
                // In this branch "PinView" maps to the imported PinView type. Views.PinView is
                // used only by the preview branch.
                NavigationService.Configure(nameof(PinView), typeof(PinView));
                // The key is "EulaView". The qualified type only picks which class is created.
                NavigationService.Configure(nameof(EulaView), typeof(Mobile.Settings.EulaView));
                // The identity selector key maps to a page whose view model is a singleton in this
                // branch.
                NavigationService.Configure(nameof(IdentitySelectorView), typeof(IdentitySelectorView));
                // The asset-lists and my-asset-lists pages get keys "AssetListsView" and
                // "MyAssetListsView", distinct from "AssetListView" and "MyAssetListView" above
                // only by the plural.
                NavigationService.Configure(nameof(AssetListsView), typeof(AssetListsView));
                NavigationService.Configure(nameof(MyAssetListsView), typeof(MyAssetListsView));
                // The key is "CreateMultipleView", and Assets.CreateMultipleView is the type it
                // maps to.
                NavigationService.Configure(nameof(CreateMultipleView), typeof(Assets.CreateMultipleView));
                NavigationService.Configure(nameof(ReportTemplateListView), typeof(ReportTemplateListView));
                NavigationService.Configure(nameof(BeginContinueWorkflowView), typeof(BeginContinueWorkflowView));
                // SaveAndFillFormView gets a key, but this branch registers no view model for it.
                NavigationService.Configure(nameof(SaveAndFillFormView), typeof(SaveAndFillFormView));
                // Both CertMap entries are keyed by their simple names, "CertMapView" and
                // "OwnerAndLocationSelectionView".
                NavigationService.Configure(nameof(Mobile.CertMap.CertMapView), typeof(Mobile.CertMap.CertMapView));
                NavigationService.Configure(nameof(Mobile.CertMap.OwnerAndLocationSelectionView), typeof(Mobile.CertMap.OwnerAndLocationSelectionView));
                // Check-in/out, user selection and clone pages each map to a singleton view model.
                NavigationService.Configure(nameof(CheckInOutView), typeof(CheckInOutView));
                NavigationService.Configure(nameof(UserSelectionView), typeof(UserSelectionView));
                NavigationService.Configure(nameof(CloneView), typeof(CloneView));
                // The four location pages get distinct keys. Only the detail page's view model is
                // transient.
                NavigationService.Configure(nameof(LocationListView), typeof(LocationListView));
                NavigationService.Configure(nameof(LocationDetailView), typeof(LocationDetailView));
                NavigationService.Configure(nameof(LocationTreeView), typeof(LocationTreeView));
                NavigationService.Configure(nameof(LocationSelectionView), typeof(LocationSelectionView));
                NavigationService.Configure(nameof(CategorySelectionView), typeof(CategorySelectionView));
                // The key "ImportView" maps to the import page.
                NavigationService.Configure(nameof(ImportView), typeof(ImportView));
                // "FracLogView" is the standard layout's single frac log page, unlike the six
                // FracLog screens of the preview branch.
                NavigationService.Configure(nameof(FracLogView), typeof(FracLogView));
                NavigationService.Configure(nameof(GenerateLabelView), typeof(GenerateLabelView));
                // This is the last key of the standard branch, after which control reaches the
                // build step.
                NavigationService.Configure(nameof(UnscheduledFormsView), typeof(UnscheduledFormsView));
            }

            // Building must stay after every registration. The provider takes its registrations
            // from the collection when it is built, so anything added to ServiceCollection after
            // this line is never resolvable from it.
            ServiceProvider serviceProvider = ApplicationInitializer.ServiceCollection.BuildServiceProvider();
            // The provider is a disposable ServiceProvider. Disposing it disposes the disposable
            // singletons it created, so it has to outlive every page that uses them.
            ApplicationInitializer.ServiceProvider = serviceProvider;
            // App and ApplicationInitializer both hold this one provider. Code that reads either
            // one resolves from the same container and gets the same singletons.
            ServiceProvider = serviceProvider;
            // This resolves from the root provider with no scope, so the scoped registration made
            // at the top gives back one instance for the life of this provider. GetRequiredService
            // throws if the service is missing, which is why the registration stays outside the
            // preview/standard branch.
            BackgroundProcessingService = ServiceProvider.GetRequiredService<IBackgroundProcessingService>();
        }
    }
}

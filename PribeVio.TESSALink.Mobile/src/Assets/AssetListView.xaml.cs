/*
 * Code-behind for an asset list page. On each appearance it takes the binding context as the asset
 * list view model, refreshes and loads it, and subscribes to its scan, refresh and data-loaded
 * events and to the app-wide barcode and tag reader events, whose results go into the view model's
 * search commands. On disappearance it unhooks the scan and refresh handlers and, unless a chip
 * read is still pending, the reader events. Filter buttons either open lookup popups, whose view
 * models are pointed at this page's view model by property name, or toggle inline date popups.
 */
using System;
using System.Linq;
using System.Reflection;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.ViewModels.Assets.AssetList;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetListView : RootContentPage
    {
        /// <summary>
        /// Assigned on each Appearing from BindingContext; Disappearing and both reader handlers
        /// dereference it, so they rely on Appearing having run with a non-null context.
        /// </summary>
        IAssetListViewModel _assetListViewModel;
        /// <summary>
        /// True only while ScanChip awaits ReadTag; Disappearing checks it so that a tag read
        /// finishing while the page is hidden still reaches TagReader_OnTagRead.
        /// </summary>
        private bool isReadingChip = false;
        /// <summary>
        /// Scroll owner inside the list's visual container, reached by reflection in the
        /// constructor; DataLoaded reads its ScrollY to re-apply the current offset.
        /// </summary>
        private ExtendedScrollView scrollview;
        public AssetListView()
        {
            InitializeComponent();
            // GetRuntimeProperties includes non-public properties, so the container is found by
            // name; First throws InvalidOperationException if no property has that name.
            var visualContainer = listView.GetType().GetRuntimeProperties().First(p => p.Name == "VisualContainer").GetValue(listView) as VisualContainer;
            // Same name lookup one level down; the 'as' cast gives null when the scroll owner is
            // of some other type.
            scrollview = visualContainer.GetType().GetRuntimeProperties().First(x => x.Name == "ScrollOwner").GetValue(visualContainer) as ExtendedScrollView;
            Appearing += AssetListView_Appearing;
            Disappearing += AssetListView_Disappearing;
        }

        private void AssetListView_Appearing(object sender, EventArgs e)
        {
            if (BindingContext == null)
                return;
            // A direct cast, so a binding context of another type throws InvalidCastException
            // instead of returning.
            _assetListViewModel = (IAssetListViewModel)BindingContext;

            if (_assetListViewModel == null)
                return;

            // Refresh and then Load run on every appearance, so coming back to the page reloads
            // the list.
            _assetListViewModel.Refresh();
            _assetListViewModel.Load();

            // Once an asset is added to the user's list, any row left swiped open is reset.
            _assetListViewModel.AddAssetToMyList += _ => listView.ResetSwipe(false);
            _assetListViewModel.ScanBarcode += AssetListViewModel_ScanBarcode;
            _assetListViewModel.ScanChip += AssetListViewModel_ScanChip;
            // Removing before adding leaves one subscription even if Appearing fires twice without
            // a Disappearing in between.
            _assetListViewModel.RefreshRequested -= AssetListViewModel_RefreshRequested;
            _assetListViewModel.RefreshRequested += AssetListViewModel_RefreshRequested;
            _assetListViewModel.DataLoaded += AssetListViewModel_DataLoaded;

            // The App events outlive the page and may still be attached after a Disappearing
            // during a chip read; remove-then-add keeps exactly one handler each.
            App.OnBarcodeRead -= TagReader_OnBarcodeRead;
            App.OnTagRead -= TagReader_OnTagRead;
            App.OnBarcodeRead += TagReader_OnBarcodeRead;
            App.OnTagRead += TagReader_OnTagRead;
        }

        private void AssetListView_Disappearing(object sender, EventArgs e)
        {
            _assetListViewModel.ScanBarcode -= AssetListViewModel_ScanBarcode;
            _assetListViewModel.ScanChip -= AssetListViewModel_ScanChip;
            _assetListViewModel.RefreshRequested -= AssetListViewModel_RefreshRequested;
            // While a chip read is pending, the reader subscriptions stay so the tag result can
            // still run the tag search.
            if (!isReadingChip)
            {
                App.OnBarcodeRead -= TagReader_OnBarcodeRead;
                App.OnTagRead -= TagReader_OnTagRead;
            }
        }

        private void AssetListViewModel_DataLoaded()
        {
            // Scrolls the list to the offset its scroll owner already holds, without animation, so
            // the position is kept after a reload.
            listView.ScrollTo(scrollview.ScrollY, animate: false);
        }

        private void AssetListViewModel_RefreshRequested()
        {
            // Refresh is marshalled onto the main thread, so RefreshRequested can be raised from
            // any thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                _assetListViewModel.Refresh();
            });
        }

        private async void AssetListViewModel_ScanBarcode()
        {
            var barcode = await App.TagReader.ReadBarcode();
            // A null or empty result from the reader runs no search.
            if (!string.IsNullOrEmpty(barcode))
            {
                _assetListViewModel.SearchByBarcodeCommand.Execute(barcode);
            }

        }

        private async void AssetListViewModel_ScanChip()
        {
            isReadingChip = true;
            // The awaited result is not used here; the tag arrives through App.OnTagRead, and the
            // flag only spans this await.
            await App.TagReader.ReadTag();
            isReadingChip = false;
        }

        private async void ShowAssetScheduleDueStatusPopup(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new AssetScheduleDueStatusSearchPopup() { BindingContext = BindingContext });
        }

        private async void ShowAttributePopup(object sender, EventArgs e)
        {
            // The lookup view model is given this page's view model and the names of the
            // properties holding the chosen value and the list of options.
            var viewModel = new LookupViewModel<Model.Attributes.Attribute>()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AssetListViewModel.AttributesSearchCriteria),
                ListDataProperty = nameof(AssetListViewModel.Attributes)
            };
            viewModel.Load();
            await Navigation.PushPopupAsync(new AttributePopup() { BindingContext = viewModel });
        }

        private async void ShowContextPopup(object sender, EventArgs e)
        {
            var viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AssetListViewModel.Context),
                ListDataProperty = nameof(AssetListViewModel.ContextTenants)
            };
            // Choosing a context reloads the owner list in the page's view model.
            viewModel.OnItemSelected += () => _assetListViewModel.LoadOwners();
            viewModel.Load();
            await Navigation.PushPopupAsync(new ContextTenantPopup() { BindingContext = viewModel });
        }

        private void ShowFromDateOfManufacturePopup(object sender, EventArgs e)
        {
            // Each tap flips IsOpen, so a second tap closes the popup; the other date buttons work
            // the same way.
            fromDateOfManufacturePopup.IsOpen = !fromDateOfManufacturePopup.IsOpen;
        }

        private void ShowFromExpirationDatePopup(object sender, EventArgs e)
        {
            fromExpirationDatePopup.IsOpen = !fromExpirationDatePopup.IsOpen;
        }

        private void ShowFromInServiceDatePopup(object sender, EventArgs e)
        {
            fromInServiceDatePopup.IsOpen = !fromInServiceDatePopup.IsOpen;
        }

        private async void ShowLocationPopup(object sender, EventArgs e)
        {
            // Unlike the generic lookups, this popup gets the location list directly and reports
            // the choice through LocationSelected; the direct casts throw if BindingContext is not
            // an AssetListViewModel.
            var viewModel = new LocationPopupViewModel(App.CurrentUser, App.CurrentSessionService)
            {
                Locations = ((AssetListViewModel)BindingContext).Locations,
                ShowLastSelected = false
            };
            // The chosen location is stored as an id and name pair in the location search
            // criterion.
            viewModel.LocationSelected += (ILocation location) =>
            {
                ((AssetListViewModel)BindingContext).LocationSearchCriteria = Ignite.IdNameValueObject.CreateNew(location.Id, location.Name);
            };
            await Navigation.PushPopupAsync(new LocationPopup() { BindingContext = viewModel });
        }

        private async void ShowManufacturerPopup(object sender, EventArgs e)
        {
            var viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AssetListViewModel.ManufacturerSearchCriteria),
                ListDataProperty = nameof(AssetListViewModel.Manufacturers)
            };
            viewModel.Load();
            await Navigation.PushPopupAsync(new ManufacturerPopup() { BindingContext = viewModel });
        }

        private async void ShowOperationTypePopup(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new CheckOperationTypePopup() { BindingContext = BindingContext });
        }

        private async void ShowOwnerPopup(object sender, EventArgs e)
        {
            var viewModel = new OwnerPopupViewModel(App.CurrentSessionService)
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AssetListViewModel.OwnerSearchCriteria),
                ListDataProperty = nameof(AssetListViewModel.Tenants),
                ShowLastSelected = false
            };
            viewModel.Load();
            // Choosing an owner reloads the location list in the page's view model.
            viewModel.OnItemSelected += async () => _assetListViewModel.LoadLocations();
            await Navigation.PushPopupAsync(new OwnerPopup() { BindingContext = viewModel });
        }

        private async void ShowStatusPopup(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new AssetStatusSearchPopup() { BindingContext = BindingContext });
        }

        private async void ShowTagsPopup(object sender, EventArgs e)
        {
            var viewModel = new TagLookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AssetListViewModel.TagSearchCriteria),
                ListDataProperty = nameof(AssetListViewModel.Tags)
            };
            viewModel.Load();
            await Navigation.PushPopupAsync(new TagsPopup() { BindingContext = viewModel });
        }

        private void ShowToDateOfManufacturePopup(object sender, EventArgs e)
        {
            toDateOfManufacturePopup.IsOpen = !toDateOfManufacturePopup.IsOpen;
        }

        private void ShowToExpirationDatePopup(object sender, EventArgs e)
        {
            toExpirationDatePopup.IsOpen = !toExpirationDatePopup.IsOpen;
        }

        private void ShowToInServiceDatePopup(object sender, EventArgs e)
        {
            toInServiceDatePopup.IsOpen = !toInServiceDatePopup.IsOpen;
        }

        private async void ShowUsersPopup(object sender, EventArgs e)
        {
            var viewModel = new LookupViewModel<Ignite.IdNameValueObject>()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AssetListViewModel.CheckedByCriteria),
                ListDataProperty = nameof(AssetListViewModel.Users)
            };
            viewModel.Load();
            await Navigation.PushPopupAsync(new UserPopup() { BindingContext = viewModel });
        }

        private void TagReader_OnBarcodeRead(string barcode)
        {
            // Barcodes from the app-wide reader go straight into the search, without the empty
            // check used by the ScanBarcode path.
            _assetListViewModel.SearchByBarcodeCommand.Execute(barcode);
        }

        /// <summary>
        /// The params signature lets the reader pass one or several tags; the whole array is the
        /// command parameter.
        /// </summary>
        private void TagReader_OnTagRead(params string[] tag)
        {
            _assetListViewModel.SearchByTagCommand.Execute(tag);
        }
    }
}

/*
 * Code-behind for an asset template list page, following the asset list page's pattern in a
 * smaller form. On each appearance it takes the binding context as the template list view model,
 * loads it, and subscribes to DataLoaded so the list's current scroll offset is re-applied after
 * data arrives. Its filter buttons open context, manufacturer and tag lookup popups whose view
 * models point back at this page's view model through property names. It has no Disappearing
 * handler and no reader events.
 */
using System;
using System.Linq;
using System.Reflection;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.ViewModels.Assets;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetTemplateListView : RootContentPage
    {
        IAssetTemplateListViewModel _assetTemplateListViewModel;
        /// <summary>
        /// Scroll owner found by reflection in the constructor; only DataLoaded reads it.
        /// </summary>
        private ExtendedScrollView scrollview;
        public AssetTemplateListView()
        {
            InitializeComponent();
            // Properties are matched by name among runtime properties, public or not; First throws
            // if the name is absent, and the 'as' casts give null for other types.
            var visualContainer = listView.GetType().GetRuntimeProperties().First(p => p.Name == "VisualContainer").GetValue(listView) as VisualContainer;
            scrollview = visualContainer.GetType().GetRuntimeProperties().First(x => x.Name == "ScrollOwner").GetValue(visualContainer) as ExtendedScrollView;
            Appearing += AssetTemplateListView_Appearing;
        }

        private void AssetTemplateListView_Appearing(object sender, EventArgs e)
        {
            if (BindingContext == null)
                return;
            // A direct cast, so a context of another type throws InvalidCastException.
            _assetTemplateListViewModel = (IAssetTemplateListViewModel)BindingContext;

            if (_assetTemplateListViewModel == null)
                return;

            // Load runs on every appearance; there is no Refresh call as on the asset list page.
            _assetTemplateListViewModel.Load();

            // Added on every Appearing and never removed in this class.
            _assetTemplateListViewModel.DataLoaded += AssetTemplateListView_DataLoaded;
        }

        private void AssetTemplateListView_DataLoaded()
        {
            // Re-applies the scroll owner's current offset without animation, so the position
            // holds after a reload.
            listView.ScrollTo(scrollview.ScrollY, animate: false);
        }

        private async void ShowContextPopup(object sender, EventArgs e)
        {
            var viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AssetTemplateListViewModel.Context),
                ListDataProperty = nameof(AssetTemplateListViewModel.ContextTenants)
            };
            // Unlike the asset list page, choosing a context here triggers no follow-up load.
            viewModel.Load();
            await Navigation.PushPopupAsync(new ContextTenantPopup() { BindingContext = viewModel });
        }

        private async void ShowManufacturerPopup(object sender, EventArgs e)
        {
            var viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AssetTemplateListViewModel.ManufacturerSearchCriteria),
                ListDataProperty = nameof(AssetTemplateListViewModel.Manufacturers)
            };
            viewModel.Load();
            await Navigation.PushPopupAsync(new ManufacturerPopup() { BindingContext = viewModel });
        }

        private async void ShowTagsPopup(object sender, EventArgs e)
        {
            var viewModel = new TagLookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AssetTemplateListViewModel.TagSearchCriteria),
                ListDataProperty = nameof(AssetTemplateListViewModel.Tags)
            };
            viewModel.Load();
            await Navigation.PushPopupAsync(new TagsPopup() { BindingContext = viewModel });
        }
    }
}

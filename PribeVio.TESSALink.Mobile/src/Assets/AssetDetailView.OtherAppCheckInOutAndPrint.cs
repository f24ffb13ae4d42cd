/*
 * Connects an asset detail page to its view model by handing it delegates for refreshing the
 * locations list, opening check-in and check-out pages, printing labels and picking a map
 * location. Check-in and check-out pages are built here and passed to the dock's view model, which
 * is reached through the frame's binding. Printing first checks two conditions on the asset and
 * reports any failure in an alert.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PribeVio.Ignite.Services.Permissions;
using PribeVio.TESSALink.ViewModels.Assets;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.Controls;

using Syncfusion.ListView.XForms;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class AssetDetailView : BasePage
    {
        /// <summary>
        /// Shadows the base property so members read the typed view model; the cast gives null if
        /// another type is bound.
        /// </summary>
        protected new AssetDetailViewModel BindingContext => base.BindingContext as AssetDetailViewModel;
        public AssetDetailView() : base( new AssetDetailViewModel() )
        {
            // Lets the view model ask the locations list to re-apply its filter and then its sort
            // order.
            BindingContext.RefreshAssetLocationsAction = () =>
            {
                AssetLocationsLV.DataSource.RefreshFilter();
                AssetLocationsLV.DataSource.RefreshSorting();
            };
            NavigationPage.SetBackButtonTitle( this, BindingContext.Translate( "Asset Details" ) );

            BindingContext.CheckInAction = OpenCheckInView;
            BindingContext.CheckOutAction = OpenCheckOutView;
            BindingContext.PrintLabelsAction = PrintLabels;
            BindingContext.MapPickerAction = OpenMapPicker;
        }

        private async void OpenCheckInView()
        {
            var dctx = ViewModelFrame.BindingContext as DockView;
            var dockvm = dctx?.BindingContext as DockViewModel;
            await dockvm?.RequestPage( new AssetCheckView() { BindingContext = { AssetComparisonId = BindingContext.ComparisonId, IsCheckIn = true } } );
        }

        private async void OpenCheckOutView()
        {
            AssetCheckView view = new AssetCheckView() { BindingContext = { AssetComparisonId = BindingContext.ComparisonId, IsCheckIn = false } };
            // Check-out pre-fills the new page's search results with this page's unscanned items,
            // which check-in does not do.
            view.BindingContext.AssetSearchResults.AddRange( BindingContext.Unscanned );
            var dctx = ViewModelFrame.BindingContext as DockView;
            var dockvm = dctx?.BindingContext as DockViewModel;
            await dockvm?.RequestPage( view );
        }
        private async void PrintLabels()
        {
            // Printing stops at the first failed check, so an asset with label printing disabled
            // reports only that error even if its type is also missing.
            if ( BindingContext.AssetModel.Asset.PrintLabel is false )
            {
                await App.Current.MainPage.DisplayAlert( BindingContext.Translate( "Print Error" ), BindingContext.Translate( "Your account is not set up to print labels." ), BindingContext.Translate( "Ok" ) );
                return;
            }

            if ( BindingContext.AssetModel.Asset.AssetType is null )
            {
                await App.Current.MainPage.DisplayAlert( BindingContext.Translate( "Print Error" ), BindingContext.Translate( "Asset type is required to print." ), BindingContext.Translate( "Ok" ) );
                return;
            }

            await BindingContext.PrintLabelsFromDataAsync();
        }
    }
}

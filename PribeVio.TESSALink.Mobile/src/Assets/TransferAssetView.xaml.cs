/*
 * Loads a TransferAssetViewModel when the page appears and opens location and owner pickers. The
 * location popup gets a view model built here from the page's Locations. It reports a choice
 * through LocationSelected, which this page turns into an IdNameValueObject on SelectedLocation.
 * The owner popup uses the lookup pattern instead, writing SelectedOwner from Owners by property
 * name. Both take ShowLastSelected from the session's remember-last-owner-and-location preference.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Mobile.Popups;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferAssetView : ContentPage
    {

        public TransferAssetView()
        {
            InitializeComponent();
            Appearing += TransferAssetView_Appearing;
        }

        private void EnhancedButton_Clicked(object sender, EventArgs e)
        {
        }

        private async void ShowLocationPopup(object sender, EventArgs e)
        {
            var locationPopupViewModel = new LocationPopupViewModel(App.CurrentUser, App.CurrentSessionService)
            {
                Locations = ((TransferAssetViewModel)BindingContext).Locations,
                ShowLastSelected = App.CurrentSessionService.GetRememberLastOwnerAndLocation()
            };

            // The location is cast to DomainEntity for its Id. Only Id and Name are copied into
            // SelectedLocation.
            locationPopupViewModel.LocationSelected += (ILocation location) =>
            {
                ((TransferAssetViewModel)BindingContext).SelectedLocation = IdNameValueObject.CreateNew(((DomainEntity)location).Id, location.Name);
            };

            // Drops a remembered location that is missing from the list. For example, with
            // Locations holding ids 3 and 7 and LastSelected having id 5, LastSelected becomes
            // null. With an empty Locations list the check is skipped and LastSelected is kept.
            if (locationPopupViewModel.Locations.Any() && locationPopupViewModel.LastSelected != null && !(locationPopupViewModel.Locations.Any(x => ((Location)x).Id == locationPopupViewModel.LastSelected.Id)))
            {
                locationPopupViewModel.LastSelected = null;
            }

            await Navigation.PushPopupAsync(new LocationPopup { BindingContext = locationPopupViewModel }, true);
        }

        private async void ShowOwnerPopup(object sender, EventArgs e)
        {
            // Unlike the location popup, this lookup writes SelectedOwner into the page's view
            // model itself, through CallingPageBindingContext.
            var ownerLookup = new OwnerPopupViewModel(App.CurrentSessionService)
            {
                CallingPageBindingContext = BindingContext as ViewModel,
                ValueProperty = nameof(TransferAssetViewModel.SelectedOwner),
                ListDataProperty = nameof(TransferAssetViewModel.Owners),
                ShowLastSelected = App.CurrentSessionService.GetRememberLastOwnerAndLocation()
            };
            ownerLookup.Load();

            await Navigation.PushPopupAsync(new OwnerPopup { BindingContext = ownerLookup }, true);
        }

        private async void TransferAssetView_Appearing(object sender, EventArgs e)
        {
            await ((TransferAssetViewModel)BindingContext).Load();
        }

    }
}

/*
 * Loads an EditAssetPropertiesViewModel each time the page appears and opens popups for status,
 * manufacturer and tags. The status popup shares this page's binding context directly. The
 * manufacturer and tag popups get lookup view models that point back at this page's view model by
 * property name. ValueProperty names where the choice is written and ListDataProperty names where
 * the options are read. The date picker's display format follows the session's date format
 * preference.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAssetPropertiesView : ContentPage
    {
        public EditAssetPropertiesView()
        {
            InitializeComponent();
            Appearing += EditAssetPropertiesView_Appearing;
        }

        private async void EditAssetPropertiesView_Appearing(object sender, EventArgs e)
        {
            // IsMobile is set only after Load completes, so Load runs with whatever IsMobile value
            // the view model already had.
            await ((EditAssetPropertiesViewModel)BindingContext).Load();
            ((EditAssetPropertiesViewModel)BindingContext).IsMobile = true;
        }

        private async void ShowStatusPopup(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new AssetEditStatusPopup { BindingContext = BindingContext }, true);
        }

        private async void ShowManufacturerPopup(object sender, EventArgs e)
        {
            // The popup gets its own lookup view model. It reaches SelectedManufacturer and
            // Manufacturers through CallingPageBindingContext plus the two property names.
            var manufacturerLookup = new LookupViewModel
            {
                CallingPageBindingContext = BindingContext as ViewModel,
                ValueProperty = nameof(EditAssetPropertiesViewModel.SelectedManufacturer),
                ListDataProperty = nameof(EditAssetPropertiesViewModel.Manufacturers)
            };
            manufacturerLookup.Load();
            await Navigation.PushPopupAsync(new ManufacturerPopup { BindingContext = manufacturerLookup }, true);
        }

        private async void ShowTagsPopup(object sender, EventArgs e)
        {
            var vm = new TagLookupViewModel
            {
                CallingPageBindingContext = BindingContext as ViewModel,
                ValueProperty = nameof(EditAssetPropertiesViewModel.SelectedTags),
                ListDataProperty = nameof(EditAssetPropertiesViewModel.Tags)
            };
            vm.Load();
            // Each tag selection calls IsDirty on the page's view model, which the manufacturer
            // lookup does not do.
            vm.OnItemSelected += () => ((EditAssetPropertiesViewModel)BindingContext).IsDirty();
                    await Navigation.PushPopupAsync(new TagsPopup { BindingContext = vm }, true);
        }

        private void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            var format = App.CurrentSessionService.GetDateFormatPreference();
            // With no preference or an empty GeneralDateFormat, the picker keeps its current
            // Format. The format is applied only once a date has been selected.
            if (format != null && !String.IsNullOrEmpty(format.GeneralDateFormat))
            {
                ((DatePicker)sender).Format = format.GeneralDateFormat;
            }
        }
    }
}

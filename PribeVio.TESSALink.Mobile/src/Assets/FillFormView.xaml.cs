/*
 * Code-behind for the page where a form is filled for a mass action. Each time the page appears,
 * it loads the FillFormViewModel bound as BindingContext, and it unloads that view model when the
 * page disappears. Both steps go through the cached fillFormViewModel field. A form template is
 * chosen in a lookup popup that writes into that same view model. The popup's selection handler
 * uses the field set on appearing.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.Mobile.Popups;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FillFormView : ContentPage
    {
        private FillFormViewModel fillFormViewModel;
        public FillFormView()
        {
            InitializeComponent();
            Appearing += FillFormView_Appearing;
            Disappearing += FillFormView_Disappearing;
        }

        private async void FillFormView_Appearing(object sender, EventArgs e)
        {
            // BindingContext must be a FillFormViewModel. Otherwise the "as" cast gives null and
            // the following call throws.
            fillFormViewModel = BindingContext as FillFormViewModel;
            await fillFormViewModel.Load();
        }

        private void FillFormView_Disappearing(object sender, EventArgs e)
        {
            // The view model is read again from BindingContext so that the one unloaded is the
            // page's current one.
            fillFormViewModel = BindingContext as FillFormViewModel;
            fillFormViewModel.Unload();
        }

        private async void ShowFormTemplatePopup(object sender, EventArgs e)
        {
            // The choice is written into the page's view model by property name, and nameof keeps
            // those names checked against FillFormViewModel.
            var itemLookup = new LookupViewModel
            {
                CallingPageBindingContext = BindingContext as ViewModel,
                ValueProperty = nameof(FillFormViewModel.SelectedFormTemplate),
                ListDataProperty = nameof(FillFormViewModel.FormTemplates)
            };
            // Attached before the popup opens, so every template choice triggers validation of the
            // mass-action fill form.
            itemLookup.OnItemSelected += async () => await fillFormViewModel.ValidateMassActionFillForm();
            itemLookup.Load();
            // The true argument animates the popup as it opens.
            await Navigation.PushPopupAsync(new FormTemplatePopup { BindingContext = itemLookup }, true);
        }
    }
}

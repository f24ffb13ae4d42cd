/*
 * Page code-behind that reloads its view model whenever the page appears, and opens a
 * form-template popup whose lookup model reads and writes the page's own view model through named
 * properties.
 */
using System;

using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.ViewModels.Forms;
using PribeVio.TESSALink.Mobile.Popups;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace PribeVio.TESSALink.Mobile.Forms
{
    public partial class ChangeOrderAndPoNumberView : ContentPage
    {
        public ChangeOrderAndPoNumberView()
        {
            InitializeComponent();
            Appearing += ChangeOrderAndPoNumberView_Appearing;
        }

        private async void ChangeOrderAndPoNumberView_Appearing(object sender, EventArgs e)
        {
            // This is awaited inside an async void handler, so each appearance triggers a reload.
            // The cast throws if the binding context is of another type.
            await ((ChangeOrderAndPoNumberViewModel)BindingContext).Load();
        }

        private async void ShowFormTemplatePopup(object sender, EventArgs e)
        {
            LookupViewModel model = new LookupViewModel()
            {
                CallingPageBindingContext = this.BindingContext as ViewModel,
                ValueProperty = "SelectedFormTemplate",
                ListDataProperty = "FormTemplates"
            };
            model.Load();
            await Navigation.PushPopupAsync(new FormTemplatePopup() { BindingContext = model });
        }
    }
}

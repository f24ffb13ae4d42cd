/*
 * Shows a page whose view model is reloaded every time the page appears, and which can open a
 * workflow template popup. Before the popup opens, the page view model's template list is fetched,
 * but only if it is still null or empty. The popup's own view model gets the page's binding
 * context and two property names as strings.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BeginContinueWorkflowView : ContentPage
    {
        public BeginContinueWorkflowView()
        {
            InitializeComponent();


            // Load runs on every appearance, not only on first display.
            this.Appearing += BeginContinueWorkflowView_Appearing;

        }

        private void BeginContinueWorkflowView_Appearing(object sender, EventArgs e)
        {
            ((BeginContinueWorkflowViewModel)this.BindingContext).Load();
        }

        private async void ShowWorkflowTemplatePopup(object sender, EventArgs e)
        {
            // A populated list is reused, so GetData runs only when nothing has been loaded yet.
            if (((BeginContinueWorkflowViewModel)this.BindingContext).WorkflowTemplates == null ||
                (((BeginContinueWorkflowViewModel)this.BindingContext).WorkflowTemplates != null &&
                 ((BeginContinueWorkflowViewModel)this.BindingContext).WorkflowTemplates.Count == 0))
            {
                await ((BeginContinueWorkflowViewModel)this.BindingContext).GetData();
            }

            var vm = new Popups.WorkflowTemplateViewModel
            {
                CallingPageBindingContext = this.BindingContext as ViewModel,
                ValueProperty = "SelectedWorkflowTemplate",
                ListDataProperty = "WorkflowTemplates"
            };
            vm.Load();

            await Navigation.PushPopupAsync(new Popups.WorkflowTemplatePopup() { BindingContext = vm });
        }
    }
}

/*
 * Code-behind for a page that applies attachments: each time the page appears it awaits Load on
 * its view model, tapping an attachment's label opens a lookup popup bound to that attachment, and
 * picking a date applies the session's date format to the picker.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class ApplyAttachmentView : ContentPage
    {
        public ApplyAttachmentView()
        {
            InitializeComponent();

            // Load runs on every Appearing, not just once after construction.
            this.Appearing += ApplyAttachmentView_Appearing;
        }

        private async void ApplyAttachmentView_Appearing(object sender, EventArgs e)
        {
            // BindingContext must already be an IApplyAttachmentsViewModel; the direct cast throws
            // otherwise.
            var viewModel = (IApplyAttachmentsViewModel)this.BindingContext;

            await viewModel.Load();
        }
        private async void ShowAttachmentLabelPopup(object sender, EventArgs e)
        {
            // The tapped element's BindingContext must be an Attachment or the cast throws; the
            // property names are plain strings, unchecked at compile time.
            var model = new LookupViewModel
            {
                CallingPageBindingContext = BindingContext as PribeVio.Ignite.ViewModels.ViewModel,
                TargetObject = (PribeVio.Ignite.Attachment)((Element)sender).BindingContext,
                IdProperty = "AttachmentLabelId",
                ValueProperty = "AttachmentLabel",
                ListDataProperty = "AttachmentLabels"
            };
            model.Load();
            await Navigation.PushPopupAsync(new AttachmentLabelPopup() { BindingContext = model });
        }


        private void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            var dateFormatPreference = App.CurrentSessionService.GetDateFormatPreference();
            // Without a non-empty preference, the picker keeps its current format.
            if (dateFormatPreference != null && !string.IsNullOrEmpty(dateFormatPreference.GeneralDateFormat))
            {
                ((DatePicker)sender).Format = dateFormatPreference.GeneralDateFormat;
            }
        }
    }
}

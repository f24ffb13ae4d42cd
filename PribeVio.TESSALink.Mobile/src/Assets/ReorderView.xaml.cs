/*
 * Loads a ReorderViewModel each time the page appears and opens a contact lookup popup. Before the
 * popup opens, GetData is awaited when the contact list is missing or empty. The lookup then reads
 * ReorderContacts and writes ReorderContact on the page's view model by property name.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReorderView : ContentPage
    {
        public ReorderView()
        {
            InitializeComponent();
            Appearing += ReorderView_Appearing;
        }
        private void ReorderView_Appearing(object sender, EventArgs e)
        {
            ((ReorderViewModel)BindingContext).Load();
        }

        private async void ShowReorderContactPopup(object sender, EventArgs e)
        {
            // True when ReorderContacts is null or has Count 0. An already populated list is
            // reused without calling GetData.
            if (((ReorderViewModel)BindingContext).ReorderContacts == null || (((ReorderViewModel)BindingContext).ReorderContacts != null && ((ReorderViewModel)BindingContext).ReorderContacts.Count == 0))
            {
                await((ReorderViewModel)BindingContext).GetData();
            }
            // Built only after GetData has finished, so Load sees the fetched contacts.
            var lookup = new ReorderContactViewModel
            {
                CallingPageBindingContext = BindingContext as ViewModel,
                ValueProperty = nameof(ReorderViewModel.ReorderContact),
                ListDataProperty = nameof(ReorderViewModel.ReorderContacts)
            };
            lookup.Load();
            await Navigation.PushPopupAsync(new ReorderContactPopup { BindingContext = lookup }, true);
        }
    }
}

/*
 * Opens a user lookup popup from this page: the handler builds a lookup view model tied to the
 * page's binding context and its property paths, loads it, then pushes the popup bound to it.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSelectionView : ContentPage
    {
        public UserSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     ShowUserPopup method to show user popup
        /// </summary>
        private async void ShowUserPopup(object sender, EventArgs e)
        {
            // The `as` cast leaves CallingPageBindingContext null when the page's context is not
            // that ViewModel type; property paths are passed as strings.
            var vm = new Popups.LookupViewModel
                { CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel, IdProperty = "SelectedUser.Id", ValueProperty = "SelectedUser", ListDataProperty = "Users" };
            // Load runs before the popup is created and pushed.
            vm.Load();

            await Navigation.PushPopupAsync(new Popups.UserPopup {BindingContext = vm});
        }
    }
}

using System;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Assets
{
    /// <summary>
    /// Classic modal: check the assets of the list in or out. The binding context is the
    /// ICheckInOutViewModel handed to the navigation service; it loads when the page appears.
    /// </summary>
    public partial class CheckInOutView : ContentPage
    {
        public CheckInOutView()
        {
            InitializeComponent();
            Appearing += CheckInOutView_Appearing;
        }

        private async void CheckInOutView_Appearing(object sender, EventArgs e)
        {
            if (BindingContext is ICheckInOutViewModel viewModel)
            {
                await viewModel.Load();
            }
        }
    }
}

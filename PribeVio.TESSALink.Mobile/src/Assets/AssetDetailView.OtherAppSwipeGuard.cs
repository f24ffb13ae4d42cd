/*
 * Cancels list-item swipes on the asset detail page while work is busy or until the operational
 * caution statement is accepted.
 */
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels.Assets;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    {

        private void OnSwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Both casts expect BindingContext to be an AssetDetailViewModel.
            e.Cancel = ((ViewModelBase)BindingContext).IsBusy || ((AssetDetailViewModel)BindingContext).OperationalCautionStatementAccepted == false;
        }
    }
}

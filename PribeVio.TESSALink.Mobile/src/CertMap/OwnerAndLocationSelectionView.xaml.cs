/*
 * Code-behind for a page that awaits Load on its OwnerAndLocationSelectionViewModel binding
 * context every time it appears. The handler is async void, so the Appearing event does not wait
 * for loading to finish.
 */
using PribeVio.TESSALink.ViewModels.CertMap;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.CertMap
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class OwnerAndLocationSelectionView : ContentPage
    {
        public OwnerAndLocationSelectionView()
        {
            this.InitializeComponent();
            this.Appearing += OwnerAndLocationSelectionView_Appearing;
        }

        private async void OwnerAndLocationSelectionView_Appearing(object sender, EventArgs e)
        {
            await (this.BindingContext as OwnerAndLocationSelectionViewModel).Load();
        }
    }
}

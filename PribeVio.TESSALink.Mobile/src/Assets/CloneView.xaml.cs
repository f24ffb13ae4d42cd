using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Assets
{
    /// <summary>
    /// Classic modal: clone the asset in ICloneViewModel.Data under a new asset number.
    /// </summary>
    public partial class CloneView : ContentPage
    {
        public CloneView()
        {
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.FracLog
{
    /// <summary>
    /// Classic Frac log modal: an asset or serial number finds the pallet in progress that holds it,
    /// and the pallet's passed assets go to My List.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FracLogView : ContentPage
    {
        public FracLogView()
        {
            InitializeComponent();
        }
    }
}

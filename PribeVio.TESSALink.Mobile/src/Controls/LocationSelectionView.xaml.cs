using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// Classic modal where a location is picked from the owner's location tree (or the last one
    /// picked).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationSelectionView : ContentPage
    {
        public LocationSelectionView()
        {
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Locations
{
    /// <summary>
    /// Classic modal showing the listed locations as a tree; the selected one opens its details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationTreeView : ContentPage
    {
        public LocationTreeView()
        {
            InitializeComponent();
        }
    }
}

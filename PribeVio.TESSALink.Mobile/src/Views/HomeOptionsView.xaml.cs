/*
 * Xamarin.Forms content view whose layout comes entirely from its XAML markup.
 */
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class HomeOptionsView : ContentView
    {
        public HomeOptionsView()
        {
            // Builds the XAML-declared controls.
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    /// <summary>
    /// Classic modal that makes the label of the chosen size for the given assets and opens it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenerateLabelView : ContentPage
    {
        public GenerateLabelView()
        {
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    /// <summary>
    /// Classic modal after saving a new asset: the schedule whose form is filled next.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveAndFillFormView : ContentPage
    {
        public SaveAndFillFormView()
        {
            InitializeComponent();
        }
    }
}

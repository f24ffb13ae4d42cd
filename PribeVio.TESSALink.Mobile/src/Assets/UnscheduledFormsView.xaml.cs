using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    /// <summary>
    /// Classic modal where a form or workflow template is picked for a new form off the asset's
    /// schedules.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnscheduledFormsView : ContentPage
    {
        public UnscheduledFormsView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Parameterless constructor for the task details page; it builds the XAML content and sets no
 * binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PribeVio.TESSALink.Mobile.Components;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskDetailsView : ExtendedContentPage
    {
        public TaskDetailsView()
        {
            InitializeComponent();
        }
    }
}

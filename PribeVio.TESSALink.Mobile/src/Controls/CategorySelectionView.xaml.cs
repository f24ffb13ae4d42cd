using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// Classic modal where a category is picked from the category tree; its tags become the selection.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategorySelectionView : ContentPage
    {
        public CategorySelectionView()
        {
            InitializeComponent();
        }
    }
}

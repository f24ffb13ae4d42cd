/*
 * Code-behind for a XAML resource dictionary whose constructor loads the resources defined in its
 * markup.
 */
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Controls
{
    public partial class BaseStyles : ResourceDictionary
    {

        public BaseStyles()
        {
            InitializeComponent();
        }
    }
}

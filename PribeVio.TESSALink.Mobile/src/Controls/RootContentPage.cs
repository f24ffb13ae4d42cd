/*
 * Page type deriving from ContentPage that adds no members or behavior.
 */
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Controls
{
    public class RootContentPage : ContentPage
    {
        public RootContentPage()
        {
        }
    }
}

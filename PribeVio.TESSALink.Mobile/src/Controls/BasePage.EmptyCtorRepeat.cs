using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// Base content page for the app's pages.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentPage" />
    public class BasePage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BasePage"/> class.
        /// </summary>
        public BasePage()
        {
        }
    }
}

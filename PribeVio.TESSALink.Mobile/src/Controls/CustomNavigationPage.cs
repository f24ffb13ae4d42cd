using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// Navigation page with the app's navigation bar colours.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.NavigationPage" />
    public class CustomNavigationPage: NavigationPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomNavigationPage"/> class.
        /// </summary>
        public CustomNavigationPage(Page root) : base(root)
        {
            this.BarTextColor = Color.White;
            // The title is copied from the root page when this is built; later changes to
            // root.Title are not carried over.
            this.BarBackgroundColor = Color.FromHex("#145396");
            this.Title = root.Title;
        }
    }
}

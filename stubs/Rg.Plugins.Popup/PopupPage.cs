// Stands in for Rg.Plugins.Popup.Pages.PopupPage of the Rg.Plugins.Popup package.
using System.Linq;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown above the current page by <see cref="Services.PopupNavigation"/>, not through
    /// Xamarin.Forms navigation.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public PopupPage()
        {
            // A popup dims the page beneath it rather than covering it.
            BackgroundColor = Color.FromHex("#80000000");
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }

        /// <summary>
        /// The host calls this when the user taps outside the popup's content. It closes the popup
        /// when <see cref="CloseWhenBackgroundIsClicked"/> is set and the page does not veto it.
        /// </summary>
        public async void SendBackgroundClick()
        {
            var handled = OnBackgroundClicked();
            if (!handled && CloseWhenBackgroundIsClicked && Services.PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await Services.PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        /// <summary>
        /// Returning true keeps the popup open after a background tap.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return false;
        }

        /// <summary>
        /// The hardware back button closes the top popup unless the page handles it itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        internal bool SendBackButtonPressedToPopup()
        {
            return OnBackButtonPressed();
        }
    }
}

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PribeVio.Ignite.Mobile.NFC.Android.Popups
{
    /// <summary>
    /// Asks the user to hold a tag to the device: the title, the picture and a cancel button bound to the
    /// reader view model. Cancel only closes the popup.
    /// </summary>
    public class NfcReaderPopup : PopupPage
    {
        public NfcReaderPopup()
        {
            var title = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = 5 };
            title.SetBinding(Label.TextProperty, nameof(INfcReaderViewModel.TitleText));

            var image = new Image { HeightRequest = 150, HorizontalOptions = LayoutOptions.FillAndExpand };
            image.SetBinding(Image.SourceProperty, nameof(INfcReaderViewModel.ImageSource));

            var cancel = new Button();
            cancel.SetBinding(Button.TextProperty, nameof(INfcReaderViewModel.CancelButtonText));
            cancel.Clicked += async (sender, e) => await PopupNavigation.Instance.PopAsync(true);

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(20),
                Children =
                {
                    new Frame
                    {
                        BackgroundColor = Color.White,
                        CornerRadius = 5,
                        Content = new StackLayout { BackgroundColor = Color.White, Children = { title, image, cancel } }
                    }
                }
            };
        }
    }
}

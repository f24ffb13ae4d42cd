// Stands in for ZXing.Net.Mobile.Forms.ZXingDefaultOverlay of the ZXing.Net.Mobile.Forms package.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// The scanner's overlay: a guide text over the preview and, when asked for, a flash button.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false,
                propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b)._flashButton.IsVisible = (bool)n);

        private readonly Button _flashButton;

        public event EventHandler FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The guide text is fixed in this stub, whereas the package's overlay has settable top
            // and bottom texts (TopText and BottomText).
            Children.Add(new Label
            {
                Text = "Hold the camera up to the barcode",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            }, 0, 0);

            _flashButton = new Button { Text = "Flash", IsVisible = false };
            _flashButton.Clicked += (s, e) => FlashButtonClicked?.Invoke(this, EventArgs.Empty);
            Children.Add(_flashButton, 0, 2);
        }

        public bool ShowFlashButton
        {
            get { return (bool)GetValue(ShowFlashButtonProperty); }
            set { SetValue(ShowFlashButtonProperty, value); }
        }
    }
}

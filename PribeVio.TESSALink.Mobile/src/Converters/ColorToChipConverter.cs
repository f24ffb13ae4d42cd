/*
 * Builds round SfChip color swatches from a collection of colors and tracks one selected chip.
 * Each chip gets a border that contrasts with its fill, and clicking a chip moves the selection
 * highlight to it and paints its parent FlexLayout in its color. The selected chip lives in a
 * field of the converter instance, so selection is shared across every chip this instance has
 * produced.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    public class ColorToChipConverter : IValueConverter
    {
        /// <summary>
        /// The chip currently highlighted; null until the first click.
        /// </summary>
        private SfChip selectedChip;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorCollection = new ObservableCollection<SfChip>();
            {
                // The bound value must be an ObservableCollection<Color>.
                foreach (var item in value as ObservableCollection<Color>)
                {
                    var colorChip = new SfChip()
                    {
                        BackgroundColor = item,
                        ShowSelectionIndicator = true,
                        SelectionIndicatorColor = Color.Transparent,
                        CornerRadius = 20,
                        WidthRequest = 40,
                        HeightRequest = 40,
                        Margin = 10,
                        BorderWidth = 1
                    };

                    colorChip.BorderColor = Color.FromRgb(-(colorChip.BackgroundColor.R - 1), -(colorChip.BackgroundColor.G - 1), -(colorChip.BackgroundColor.B - 1));
                    // Xamarin color channels range from 0 to 1, so this is the mean channel value:
                    // navy (0, 0, 0.5) gives about 0.17 and a white border, yellow (1, 1, 0) gives
                    // about 0.67 and a black border.
                    var brightness = (colorChip.BackgroundColor.R + colorChip.BackgroundColor.G + colorChip.BackgroundColor.B) / 3.0;
                    colorChip.BorderColor = brightness < 0.5 ? Color.White : Color.Black;


                    colorChip.Clicked += ColorChip_Clicked;
                    colorCollection.Add(colorChip);
                }
                return colorCollection;
            }
        }

        /// <summary>
        /// Clears the highlight on the previously selected chip, then highlights the clicked one
        /// and tints its container.
        /// </summary>
        private void ColorChip_Clicked(object sender, EventArgs e)
        {
            if (null != selectedChip)
            {
                selectedChip.ShowSelectionIndicator = false;
                selectedChip.BorderWidth = 1;
            }
            // The clicked chip must be an SfChip placed directly inside a FlexLayout.
            selectedChip = sender as SfChip;
            (selectedChip.Parent as FlexLayout).BackgroundColor = selectedChip.BackgroundColor;
            selectedChip.ShowSelectionIndicator = true;
            // The indicator reuses the contrasting border color so it stays visible on the chip's
            // fill.
            selectedChip.SelectionIndicatorColor = selectedChip.BorderColor;
            selectedChip.BorderWidth = 3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

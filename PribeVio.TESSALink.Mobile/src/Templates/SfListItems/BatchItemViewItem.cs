/*
 * Builds the row template for the batch list in code: a two-way checkbox next to a column holding
 * the number with its NEW marker, the serial, the description, and a line of search-method labels.
 * Every binding is a path string resolved against the row's binding context. That context must
 * therefore expose Item, IsNew, IsSelected and the three search flags; a missing name fails
 * silently rather than at compile time.
 */
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Templates.SfListItems
{
    /// <summary>
    /// Row of the batch list: the asset's number, serial number and description, and how it was
    /// found (barcode, chip or number/serial), with new assets marked.
    /// </summary>
    public class BatchItemViewItem : ContentView
    {
        public BatchItemViewItem()
        {
            var number = new Label { FontAttributes = FontAttributes.Bold };
            number.SetBinding(Label.TextProperty, "Item.Number");

            var serial = new Label();
            // The serial is shown with a prefix, e.g. a value of 12345 reads "S/N: 12345".
            serial.SetBinding(Label.TextProperty, "Item.SerialNumber", stringFormat: "S/N: {0}");

            var description = new Label();
            description.SetBinding(Label.TextProperty, "Item.Description");

            var isNew = new Label { Text = "NEW", TextColor = Color.Green, FontAttributes = FontAttributes.Bold };
            // The NEW text is fixed; only its visibility follows IsNew.
            isNew.SetBinding(IsVisibleProperty, "IsNew");

            var byBarcode = new Label { Text = "Barcode" };
            byBarcode.SetBinding(IsVisibleProperty, "IsBarcodeSearch");
            var byChip = new Label { Text = "RFID" };
            byChip.SetBinding(IsVisibleProperty, "IsChipIdSearch");
            var byNumber = new Label { Text = "Number/Serial" };
            // Each method label shows only while its flag is true. If several flags are true, all
            // of their labels appear side by side.
            byNumber.SetBinding(IsVisibleProperty, "IsNumberSerialSearch");

            var selected = new CheckBox();
            // Two-way, so ticking the box writes IsSelected back to the row's item.
            selected.SetBinding(CheckBox.IsCheckedProperty, "IsSelected", BindingMode.TwoWay);

            // The inner column fills and expands, so the texts get all the width the checkbox
            // leaves.
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5),
                Children =
                {
                    selected,
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new StackLayout { Orientation = StackOrientation.Horizontal, Children = { number, isNew } },
                            serial,
                            description,
                            new StackLayout { Orientation = StackOrientation.Horizontal, Children = { byBarcode, byChip, byNumber } }
                        }
                    }
                }
            };
        }
    }
}

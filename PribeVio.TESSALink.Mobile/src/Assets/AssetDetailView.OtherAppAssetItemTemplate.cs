/*
 * Builds the row template for a list of assets: each row is a white rounded frame holding a grid
 * with a 100-unit image column beside a column of four one-line labels bound to the item's number,
 * description, owner name and location name. The image source is bound to the item's image bytes
 * through a converter looked up by key, page resources first and then application resources, with
 * a PNG file name as the converter parameter.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using TESSA = PribeVio.TESSALink;

namespace PribeVio.TESSALink.Mobile.Assets
{
    using Barcode;
    using Behaviors;
    using Controls;
    using Converters;
    using Forms = PribeVio.Ignite.Mobile.Barcode.XamarinForms;
    using Helpers;
    using Jobs.Reporting;
    using Services.Mobile;
    using ViewModels;

    public partial class AssetDetailView : BasePage
    {
        private DataTemplate CreateAssetItemTemplate()
        {
            // The factory lambda runs for each cell created, so every row gets its own views.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The fixed first column matches the image's 100-unit height; the second column
                // takes the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new CachedImage
                {
                    DownsampleToViewSize = true,
                    HeightRequest = 100d,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(image, 0);
                image.SetBinding(CachedImage.SourceProperty, new Binding(
                    "ImageBytes",
                    converter: LookupResource("ByteArrayToImageSourceConverter") as IValueConverter,
                    converterParameter: "object_cube_64.png"));
                grid.Children.Add(image);

                var details = new StackLayout
                {
                    Margin = new Thickness(5d, 0d)
                };
                Grid.SetColumn(details, 1);
                details.Children.Add(CreateTruncatedLabel("Number"));
                details.Children.Add(CreateTruncatedLabel("Description"));
                details.Children.Add(CreateTruncatedLabel("Owner.Name"));
                details.Children.Add(CreateTruncatedLabel("Location.Name"));
                grid.Children.Add(details);

                var frame = new Frame
                {
                    CornerRadius = 5f,
                    Margin = new Thickness(10d, 5d),
                    Padding = new Thickness(5d, 5d, 5d, 15d),
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    Content = grid
                };

                return new ViewCell { View = frame };
            });
        }

        private static Label CreateTruncatedLabel(string path)
        {
            // Tail truncation keeps each field on one line, so long values don't make the row
            // taller.
            var label = new Label { LineBreakMode = LineBreakMode.TailTruncation };
            // Dotted paths such as "Owner.Name" walk nested properties of the row's binding
            // context.
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        private object LookupResource(string key)
        {
            // A page-level entry shadows an application-level one with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}

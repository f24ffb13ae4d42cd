/*
 * Builds the ListView's row template. Each item shows as a white rounded card holding a grid: the
 * item's Name and a colored Status badge on top, a gray divider, then PerformedBy and
 * CompletedDate. Status feeds two converters from application resources, one for the badge text
 * and one for its color.
 */
using PribeVio.TESSALink.Mobile.Controls;
using System;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    {

        protected void LoadDataTemplate()
        {
            // The factory runs for each row the list creates, so no controls are shared between
            // rows.
            this.ListView.ItemTemplate = new DataTemplate(() =>
            {
                // The 2:1 star widths give the name two thirds of the width and the badge one
                // third.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto }
                    }
                };

                // The resource indexer throws if a key is missing, so the template needs the
                // "Label" style and the three converter keys to be registered.
                var name = new Label { Style = (Style)Application.Current.Resources["Label"], FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                name.SetBinding(Label.TextProperty, new Binding { Path = "Name" });
                grid.Children.Add(name, 0, 0);

                var statusLabel = new Label { Style = (Style)Application.Current.Resources["Label"], TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
                statusLabel.SetBinding(Label.TextProperty, new Binding { Converter = (IValueConverter)Application.Current.Resources["FormStatusEnumConverter"], Path = "Status" });
                // Zero padding lets the bound background color fill the whole area behind the
                // status text.
                var barcode = new Frame { CornerRadius = 5, Padding = new Thickness(0), HasShadow = false, Content = statusLabel };
                barcode.SetBinding(Frame.BackgroundColorProperty, new Binding { Converter = (IValueConverter)Application.Current.Resources["FormStatusToColorConverter"], Path = "Status" });
                grid.Children.Add(barcode, 1, 0);
                // These are the left, right, top and bottom bounds, so the divider spans both
                // columns of row 1.
                grid.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.Gray }, 0, 2, 1, 2);

                var performedBy = new Label { Style = (Style)Application.Current.Resources["Label"], LineBreakMode = LineBreakMode.TailTruncation };
                performedBy.SetBinding(Label.TextProperty, new Binding { Path = "PerformedBy" });
                grid.Children.Add(performedBy, 0, 2, 2, 3);

                var completedDate = new Label();
                completedDate.SetBinding(Label.TextProperty, new Binding { Converter = (IValueConverter)Application.Current.Resources["UtcToLocalConverter"], Path = "CompletedDate" });
                // The date fills only the first column of the last row, and it has no shared
                // style.
                grid.Children.Add(completedDate, 0, 3);

                // The margin is 10 horizontally and 5 vertically, which separates adjacent cards.
                return new Frame { CornerRadius = 5, Margin=new Thickness(10,5), Padding = new Thickness(5), HasShadow =false, BackgroundColor = Color.White, Content = grid };
            });
        }
    }
}

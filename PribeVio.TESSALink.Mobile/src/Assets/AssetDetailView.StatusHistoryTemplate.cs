/*
 * Builds, in code, the list cell for one status history entry and finds the styles and converters
 * it needs by key. LoadDataTemplate lays out a two-row grid inside a white rounded frame: the date
 * converted to local time, a coloured status badge, then who made the update. FindResource
 * searches the resources of each element in parentValues first and then the application's
 * resources. parentValues must be set before LoadDataTemplate runs for page-level resources to be
 * found.
 */
using PribeVio.TESSALink.Mobile.Controls;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    {
        private sealed partial class StatusHistoryTemplate
        {
            /// <summary>
            /// Elements whose Resources are searched in array order; the first element holding the
            /// key wins.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The first column takes the remaining width and the second only what the status
                // badge needs.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var dateLabel = new Label
                {
                    Style = (Style)FindResource("Label")
                };
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 0);
                // Bound without a source, so Date is read from the cell's binding context.
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date", converter: (IValueConverter)FindResource("UtcToLocalConverter")));
                grid.Children.Add(dateLabel);

                var statusFrame = new Frame
                {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    CornerRadius = 5f
                };
                Grid.SetRow(statusFrame, 0);
                Grid.SetColumn(statusFrame, 1);
                // The badge colour comes from Status through a converter, while its text comes
                // from ResolvedStatus.
                statusFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Status", converter: (IValueConverter)FindResource("AssetStatusToColorEnumConverter")));

                var statusLabel = new Label
                {
                    Style = (Style)FindResource("Label"),
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                statusLabel.SetBinding(Label.TextProperty, new Binding("ResolvedStatus"));
                statusFrame.Content = statusLabel;
                grid.Children.Add(statusFrame);

                var updatedByLabel = new Label
                {
                    Style = (Style)FindResource("Label")
                };
                Grid.SetRow(updatedByLabel, 1);
                Grid.SetColumn(updatedByLabel, 0);
                // Spans both columns, so the updated-by text can use the full width under the date
                // and badge.
                Grid.SetColumnSpan(updatedByLabel, 2);
                updatedByLabel.SetBinding(Label.TextProperty, new Binding("UpdatedBy"));
                grid.Children.Add(updatedByLabel);

                var frame = new Frame
                {
                    CornerRadius = 5f,
                    Margin = new Thickness(10, 5),
                    Padding = new Thickness(5),
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    Content = grid
                };

                return new ViewCell { View = frame };
            }

            /// <summary>
            /// Returns null when the key is found nowhere. A null casts without error, so a missing
            /// style leaves a label unstyled and a missing converter leaves its binding
            /// unconverted.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                var application = Application.Current;
                if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out var applicationValue))
                {
                    return applicationValue;
                }

                return null;
            }
        }
    }
}

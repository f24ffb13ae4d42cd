/*
 * Builds, in code, the list cell for one asset check: a white rounded frame around a grid with the
 * operation type and date on the top row and the full check reference on the row below, each label
 * bound to a property of the cell's item. The style and converters are looked up by key, first in
 * the resources of each element in parentValues, then in the application resources. If a key is
 * found in neither, building the cell fails.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : PribeVio.TESSALink.Mobile.Controls.BasePage
    {
        private sealed class AssetCheckTemplate
        {
            /// <summary>
            /// Searched in array order, so the first element whose resources hold a key wins;
            /// entries that are not VisualElements are skipped.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call creates new controls, so every cell gets its own grid and labels rather
            /// than sharing instances.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star column takes the width left after the auto column fits the date, so a
                // long operation type is truncated before the date is.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var operationTypeLabel = new Label();
                Grid.SetRow(operationTypeLabel, 0);
                Grid.SetColumn(operationTypeLabel, 0);
                operationTypeLabel.Style = (Style)FindResource("Label");
                // Resources are resolved while the cell is built, so a missing key throws here and
                // no cell is returned.
                operationTypeLabel.SetBinding(Label.TextProperty, new Binding("OperationType", converter: (IValueConverter)FindResource("AssetCheckOperationTypeEnumConverter")));
                operationTypeLabel.LineBreakMode = LineBreakMode.TailTruncation;
                grid.Children.Add(operationTypeLabel);

                var operationDateLabel = new Label();
                Grid.SetRow(operationDateLabel, 0);
                Grid.SetColumn(operationDateLabel, 1);
                operationDateLabel.Style = (Style)FindResource("Label");
                operationDateLabel.SetBinding(Label.TextProperty, new Binding("OperationDate", converter: (IValueConverter)FindResource("UtcToLocalDateTimeConverter")));
                operationDateLabel.LineBreakMode = LineBreakMode.TailTruncation;
                grid.Children.Add(operationDateLabel);

                var referenceLabel = new Label();
                Grid.SetRow(referenceLabel, 1);
                Grid.SetColumn(referenceLabel, 0);
                // Spanning both columns gives the reference the full card width.
                Grid.SetColumnSpan(referenceLabel, 2);
                referenceLabel.Style = (Style)FindResource("Label");
                referenceLabel.SetBinding(Label.TextProperty, new Binding("CheckFullReference"));
                referenceLabel.LineBreakMode = LineBreakMode.TailTruncation;
                grid.Children.Add(referenceLabel);

                var frame = new Frame
                {
                    CornerRadius = 5,
                    Margin = new Thickness(10, 5),
                    Padding = new Thickness(5),
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    Content = grid
                };

                return new ViewCell { View = frame };
            }

            private object FindResource(string key)
            {
                // When parentValues is null, only the application resources are searched.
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

                // If there is no current application, the search falls through to the exception.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}

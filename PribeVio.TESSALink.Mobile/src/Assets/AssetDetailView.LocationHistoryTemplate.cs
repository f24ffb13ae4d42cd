/*
 * Builds in code the row template for an asset's location history list. Each row is a white
 * rounded frame around a grid of truncating labels bound to the item's Date, UpdatedBy, OwnerName
 * and LocationName. Styles and converters are looked up by key, first in the page's resources and
 * then in the application's.
 */
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels.Assets;
using PribeVio.TESSALink.ViewModels.Assets.AssetDetails;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    {
        #region Private Fields

        private AssetDetailViewModel _viewModel;

        #endregion

        #region Public Constructors


        #endregion

        #region Private Methods

        private DataTemplate CreateHistoryItemTemplate()
        {
            // The factory runs once per row, so each cell gets its own grid and labels rather than
            // sharing one view.
            return new DataTemplate(() =>
            {
                // The star column takes the width the Auto column leaves over, so UpdatedBy keeps
                // its natural width beside the date and the date text is cut first.
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                var dateLabel = CreateHistoryLabel();
                // If no resource has this key, the converter is null and the binding shows Date
                // unconverted.
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date", converter: FindResource<IValueConverter>("UtcToLocalConverter")));
                grid.Children.Add(dateLabel, 0, 0);

                var updatedByLabel = CreateHistoryLabel();
                updatedByLabel.SetBinding(Label.TextProperty, new Binding("UpdatedBy"));
                grid.Children.Add(updatedByLabel, 1, 0);

                var ownerLabel = CreateHistoryLabel();
                ownerLabel.SetBinding(Label.TextProperty, new Binding("OwnerName"));
                grid.Children.Add(ownerLabel, 0, 1);

                var locationLabel = CreateHistoryLabel();
                locationLabel.SetBinding(Label.TextProperty, new Binding("LocationName"));
                grid.Children.Add(locationLabel, 0, 2);

                var frame = new Frame
                {
                    CornerRadius = 5f,
                    Margin = new Thickness(10d, 5d),
                    Padding = new Thickness(5d),
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    Content = grid
                };

                return new ViewCell { View = frame };
            });
        }

        private Label CreateHistoryLabel()
        {
            // If no "Label" style is found, Style is set to null and the label keeps its default
            // look.
            return new Label
            {
                Style = FindResource<Style>("Label"),
                LineBreakMode = LineBreakMode.TailTruncation
            };
        }

        /// <summary>
        /// Page resources win over an application resource with the same key. A value of another
        /// type makes the cast throw, and a missing key gives null for reference types.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;

            return default;
        }

        #endregion
    }
}

/*
 * Builds a horizontal row of two tappable colored panels, "Fill Form" and "Delete", for a schedule
 * shown on the asset detail page. Each tap runs a command taken from the page's view model and
 * passes the row's own bound item as the parameter. The row's visibility follows the view model's
 * CanUpdateAsset flag. Two helpers look up styles first on the page, then on the application, and
 * translate label text through the translation converter.
 */
using PribeVio.TESSALink.Mobile.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    {
        /// <summary>
        /// Creates a new view on each call. The host must give the returned container a binding
        /// context, such as a list item, so the "." parameter bindings have a schedule to pass.
        /// </summary>
        private View LoadScheduleActionsTemplate()
        {
            StackLayout container = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Using the page as the binding source lets the path reach the page's view model,
            // while the container's own binding context stays the row item.
            container.SetBinding(StackLayout.IsVisibleProperty, new Binding("BindingContext.CanUpdateAsset", source: this));

            // Fill Form
            {
                StackLayout wrapper = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(r: (174f / 255f), g: (198f / 255f), b: (207f / 255f)),
                };

                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NewFormCommand", source: this));
                // The recognizer inherits its binding context through wrapper from the container,
                // so "." resolves to the row item and not to the page's view model.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                wrapper.GestureRecognizers.Add(tap);

                StackLayout iconWrapper = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                Image icon = new Image()
                {
                    BackgroundColor = Color.Transparent,
                    Source = "clipboard_check_edit_32.png"
                };

                iconWrapper.Children.Add(icon);

                Label labelDetail = new Label()
                {
                    Style = (Style)GetStaticResource("FieldLabel"),
                    TextColor = Color.White,
                    Text = Translate("Fill Form"),
                };

                iconWrapper.Children.Add(labelDetail);

                wrapper.Children.Add(iconWrapper);

                container.Children.Add(wrapper);
            }

            // Delete
            {
                StackLayout wrapper = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(r: (255f / 255f), g: (105f / 255f), b: (97f / 255f)),
                };

                wrapper.SetBinding(StackLayout.IsVisibleProperty, new Binding("BindingContext.CanUpdateAsset", source: this));

                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteScheduleCommand", source: this));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                wrapper.GestureRecognizers.Add(tap);

                StackLayout iconWrapper = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                Image icon = new Image()
                {
                    BackgroundColor = Color.Transparent,
                    Source = "garbage_can_32.png"
                };

                iconWrapper.Children.Add(icon);

                Label labelDetail = new Label()
                {
                    Style = (Style)GetStaticResource("FieldLabel"),
                    TextColor = Color.White,
                    Text = Translate("Delete"),
                };

                iconWrapper.Children.Add(labelDetail);

                wrapper.Children.Add(iconWrapper);

                container.Children.Add(wrapper);
            }

            return container;
        }

        /// <summary>
        /// Checks the page's own dictionary first, so a page-level style with the same key takes
        /// precedence over the application-wide one.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            // The ResourceDictionary indexer throws KeyNotFoundException when the key is missing
            // at application level. The result is null when there is no current application.
            return Application.Current?.Resources[key];
        }

        private static string Translate(string text)
        {
            IMarkupExtension translation = new Converters.TranslationConverter { Text = text };
            // The converter is used as a markup extension outside XAML, so no service provider is
            // passed. The result is cast directly to string.
            return (string)translation.ProvideValue(null);
        }
    }
}

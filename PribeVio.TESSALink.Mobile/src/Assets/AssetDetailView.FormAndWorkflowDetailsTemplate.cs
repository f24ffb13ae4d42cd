/*
 * Builds two side-by-side tappable tiles for the asset detail page, one for form details and one
 * for workflow details. Each tile comes from CreateDetailsTile, which takes its tap command from
 * root's BindingContext and passes the tile's own inherited binding context as the command
 * parameter. The workflow tile shows only while IsPartOfWorkflow is true. Tile labels are
 * translated from a key and styled through GetStyle, which looks in page resources before
 * application resources.
 */
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets {

    public partial class AssetDetailView : BasePage {

        private View CreateFormAndWorkflowDetailsTemplate() {
            var container = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var formDetails = CreateDetailsTile("BindingContext.ViewFormDetailsCommand", "clipboard_check_edit_32.png", "FormDetails");
            container.Children.Add(formDetails);

            var workflowDetails = CreateDetailsTile("BindingContext.WorkflowDetailsCommand", "signpost2_32.png", "WorkflowDetails");
            // The binding has no explicit source, so IsPartOfWorkflow is read from the tile's
            // inherited binding context.
            workflowDetails.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPartOfWorkflow"));
            container.Children.Add(workflowDetails);

            return container;
        }

        private StackLayout CreateDetailsTile(string commandPath, string imageSource, string textKey) {
            var tile = new StackLayout {
                BackgroundColor = Color.FromHex("#AEC6CF"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var tap = new TapGestureRecognizer();
            // The binding resolves against root rather than the inherited context, so
            // "BindingContext.X" reads command X from root's BindingContext.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: root));
            // The "." path passes the tile's whole inherited binding context as the command
            // parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            tile.GestureRecognizers.Add(tap);

            var content = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            content.Children.Add(new Image {
                BackgroundColor = Color.Transparent,
                Source = ImageSource.FromFile(imageSource)
            });

            var label = new Label {
                Style = GetStyle("FieldLabel"),
                TextColor = Color.White
            };
            // The translation runs once, when the tile is built, so the label text is fixed at
            // that point.
            label.Text = (string)((IMarkupExtension)new TranslationConverter { Text = textKey }).ProvideValue(null);
            content.Children.Add(label);

            tile.Children.Add(content);
            return tile;
        }

        private Style GetStyle(string key) {
            // A style in the page's own resources takes precedence over one with the same key in
            // application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }
    }
}

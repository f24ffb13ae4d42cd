/*
 * Builds a data template whose button runs the item's AddAttributeCommand, carries a translated
 * label, and is shown only while the page's view model allows asset updates.
 */
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    {
        private DataTemplate CreateAddAttributeTemplate()
        {
            return new DataTemplate(() =>
            {
                var translation = new TranslationConverter { Text = "AddAttribute" };

                // The label is resolved once per created item by calling the converter directly as
                // a markup extension, so it does not update afterward.
                var addAttributeButton = new EnhancedButton
                {
                    Text = (string)((IMarkupExtension)translation).ProvideValue(null),
                    Image = "plus_32.png"
                };
                addAttributeButton.SetDynamicResource(VisualElement.StyleProperty, "DefaultButton");
                addAttributeButton.SetDynamicResource(EnhancedButton.DisabledStyleProperty, "DisabledButton");
                addAttributeButton.SetBinding(Button.CommandProperty, "AddAttributeCommand");
                // The source is the page itself, so visibility follows the page's binding context,
                // while the command binds to the item's.
                addAttributeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanUpdateAsset", source: this));

                var layout = new StackLayout();
                layout.Children.Add(addAttributeButton);
                return layout;
            });
        }
    }
}

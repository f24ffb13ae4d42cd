/*
 * Builds a layout holding one add-attribute button, wired to the bound AddAttributeCommand and
 * shown only while the page's binding context reports CanUpdateAsset. Button styles are looked up
 * through FindStyle.
 */
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    {
        private View CreateAddAttributeTemplate()
        {
            var stackLayout = new StackLayout();
            var addAttributeButton = new EnhancedButton
            {
                Text = (string)((IMarkupExtension)new TranslationConverter { Text = "AddAttribute" }).ProvideValue(null),
                Image =  new FileImageSourceConverter().ConvertFromInvariantString("plus_32.png") as FileImageSource,
                Style = FindStyle("DefaultButton"),
                DisabledStyle = FindStyle("DisabledButton")
            };
            // With no explicit source, this binding resolves against whatever BindingContext the
            // button inherits.
            addAttributeButton.SetBinding(Button.CommandProperty, "AddAttributeCommand");
            // The source is the page itself, so visibility follows the page's BindingContext.
            addAttributeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanUpdateAsset", source: this));
            stackLayout.Children.Add(addAttributeButton);
            return stackLayout;
        }

        private Style FindStyle(string key)
        {
            // Page-level resources take precedence; application resources are consulted only when
            // the page lacks the key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }
    }
}

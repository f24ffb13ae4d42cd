/*
 * Builds a data template whose every instance is a stack layout holding one add-schedule button.
 * The button's command binds against whatever context the template instance receives, while its
 * visibility follows the page's own context. FindStyle supplies its styles from the page's
 * resources, falling back to the application's.
 */
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    {
        private DataTemplate CreateAddScheduleTemplate()
        {
            // The factory runs per created instance, so each gets its own button and bindings.
            return new DataTemplate(() =>
            {
                var addScheduleButton = new EnhancedButton
                {
                    Text = Translate("AddSchedule"),
                    Style = FindStyle("DefaultButton"),
                    DisabledStyle = FindStyle("DisabledButton")
                };
                addScheduleButton.SetValue(Button.ImageProperty, ImageSource.FromFile("plus_32.png"));
                addScheduleButton.SetBinding(Button.CommandProperty, "AddScheduleCommand");
                // Using the page as binding source makes visibility follow the page's
                // BindingContext, not the item's.
                addScheduleButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanUpdateAsset", source: this));

                var layout = new StackLayout();
                layout.Children.Add(addScheduleButton);
                return layout;
            });
        }


        private Style FindStyle(string key)
        {
            // A page-level style overrides an application-level one with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Style)value;
            }

            // A key missing here too makes the indexer throw rather than return null.
            return (Style)Application.Current.Resources[key];
        }
    }
}

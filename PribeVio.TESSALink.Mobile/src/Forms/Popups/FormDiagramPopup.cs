/*
 * Builds the diagram-choice panel in code rather than XAML: a translated title and three buttons,
 * centred on a white background. The two diagram buttons get their commands from the binding
 * context by property name, so the caller must set a context exposing them. Every button closes
 * the popup through its Clicked handler.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Forms.Popups
{
    /// <summary>
    /// Shown when a form has both its own diagram and the asset's diagram: the user picks which one
    /// to open (FormDiagramPopupViewModel ViewAssetDiagramCommand / ViewFormDiagramCommand); the
    /// popup closes after the choice or on Cancel.
    /// </summary>
    public class FormDiagramPopup : PopupPage
    {
        public FormDiagramPopup()
        {
            var assetDiagramButton = new Button { Text = App.TranslationService.Translate("AssetDiagram") };
            // The command is bound by name only; if the context lacks ViewAssetDiagramCommand, the
            // button has no command and just closes the popup.
            assetDiagramButton.SetBinding(Button.CommandProperty, "ViewAssetDiagramCommand");
            // PopAsync removes the topmost popup, which is this one while it is shown.
            assetDiagramButton.Clicked += async (s, e) => await PopupNavigation.Instance.PopAsync();

            var formDiagramButton = new Button { Text = App.TranslationService.Translate("FormDiagram") };
            formDiagramButton.SetBinding(Button.CommandProperty, "ViewFormDiagramCommand");
            formDiagramButton.Clicked += async (s, e) => await PopupNavigation.Instance.PopAsync();

            var cancelButton = new Button { Text = App.TranslationService.Translate("Cancel") };
            // Cancel binds no command, so it only closes.
            cancelButton.Clicked += async (s, e) => await PopupNavigation.Instance.PopAsync();

            // Thickness(20, 40) sets 20 left and right and 40 top and bottom, keeping the panel
            // clear of the screen edges.
            Content = new StackLayout
            {
                Padding = 10,
                Margin = new Thickness(20, 40),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = App.TranslationService.Translate("Diagram"), FontAttributes = FontAttributes.Bold, FontSize = 18 },
                    assetDiagramButton,
                    formDiagramButton,
                    cancelButton
                }
            };
        }
    }
}

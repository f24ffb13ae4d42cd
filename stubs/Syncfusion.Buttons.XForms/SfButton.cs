// Stands in for Syncfusion.XForms.Buttons.SfButton of the Syncfusion.Xamarin.Buttons package.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// A button; its text, font, command and style are those of <see cref="Button"/>.
    /// </summary>
    public class SfButton : Button
    {
    }
}

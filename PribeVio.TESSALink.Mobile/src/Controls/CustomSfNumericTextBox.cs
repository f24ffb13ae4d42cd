using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Syncfusion.SfNumericTextBox.XForms;

namespace PribeVio.TESSALink.Mobile.Controls
{
    #region Controls

    /// <summary>
    /// Custom control for Numeric Box
    /// </summary>
    /// <seealso cref="Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox" />
    public class CustomSfNumericTextBox : SfNumericTextBox
    {
    }

    #endregion
}

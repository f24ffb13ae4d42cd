/*
 * Android renderer for the Syncfusion numeric text box that switches the native control's input
 * type to the phone class, so the soft keyboard shows a phone-style keypad instead of the default
 * one.
 */
using Android.Text;
using Android.Widget;
using Syncfusion.SfNumericTextBox.XForms.Droid;
using Xamarin.Forms.Platform.Android;

namespace PribeVio.TESSALink.Mobile.Droid.Renderers
{
    public class CustomNumericSfTextBoxRenderer : SfNumericTextBoxRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox> e)
        {
            base.OnElementChanged(e);

            // The guard means the input type is changed only when a native control exists at the
            // time the element changes.
            if (Control != null)
            {
                Control.InputType = InputTypes.ClassPhone;
            }
        }
    }
}

// Stands in for Syncfusion.SfNumericTextBox.XForms.Droid.SfNumericTextBoxRenderer of the Syncfusion.Xamarin.SfNumericTextBox package.
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Syncfusion.SfNumericTextBox.XForms.Droid;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox), typeof(SfNumericTextBoxRenderer))]

namespace Syncfusion.SfNumericTextBox.XForms.Droid
{
    /// <summary>
    /// Draws a numeric text box with an Android edit text that shows the box's text and takes
    /// numbers.
    /// </summary>
    public class SfNumericTextBoxRenderer : ViewRenderer<Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox, EditText>
    {
        public SfNumericTextBoxRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Renders in the context Xamarin.Forms was started with.
        /// </summary>
        public SfNumericTextBoxRenderer() : base(Xamarin.Forms.Forms.Context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;

            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new EditText(Context) { InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned });
                Control.Text = e.NewElement.Text;
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
            }
        }

        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Xamarin.Forms.Entry.TextProperty.PropertyName && Control != null)
                Control.Text = Element.Text;
        }
    }
}

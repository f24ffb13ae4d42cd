// Stands in for Syncfusion.XForms.Buttons.SfRadioButton and StateChangedEventArgs of the Syncfusion.Xamarin.Buttons package.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }

    /// <summary>
    /// A radio button with a text label that reports each change of its checked state through
    /// <see cref="StateChanged"/>.
    /// </summary>
    public class SfRadioButton : RadioButton
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton), null,
                propertyChanged: (b, o, n) => ((SfRadioButton)b).Content = n);

        public SfRadioButton()
        {
            CheckedChanged += (s, e) => StateChanged?.Invoke(this, new StateChangedEventArgs(e.Value));
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        /// <summary>
        /// The label beside the button.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}

// Stands in for Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox, ValueEventArgs and Parsers of the Syncfusion.Xamarin.SfNumericTextBox package.
using System;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    /// <summary>
    /// What kind of number <see cref="SfNumericTextBox.Value"/> holds.
    /// </summary>
    public enum Parsers
    {
        Double,
        Decimal
    }

    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>
    /// An entry for a number. Typed text becomes <see cref="Value"/>, limited to
    /// <see cref="Minimum"/>..<see cref="Maximum"/> and rounded to
    /// <see cref="MaximumNumberDecimalDigits"/> decimals; an empty entry is null when
    /// <see cref="AllowNull"/> is set and 0 otherwise. Text that is not a number leaves the value
    /// as it was. Setting the value shows it as text.
    /// </summary>
    public class SfNumericTextBox : Entry
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfNumericTextBox)b).OnValueChanged(o, n));

        public static readonly BindableProperty AllowNullProperty =
            BindableProperty.Create(nameof(AllowNull), typeof(bool), typeof(SfNumericTextBox), false);

        /// <summary>
        /// This stub keeps the border color but never draws a border with it, unlike Syncfusion's
        /// control, which draws its border in this color.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfNumericTextBox), Color.Default);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(decimal), typeof(SfNumericTextBox), decimal.MaxValue);

        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(decimal), typeof(SfNumericTextBox), decimal.MinValue);

        public static readonly BindableProperty MaximumNumberDecimalDigitsProperty =
            BindableProperty.Create(nameof(MaximumNumberDecimalDigits), typeof(int), typeof(SfNumericTextBox), 2,
                propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ShowValue());

        public static readonly BindableProperty ReturnCommandProperty =
            BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(SfNumericTextBox), null);

        public static readonly BindableProperty ParserModeProperty =
            BindableProperty.Create(nameof(ParserMode), typeof(Parsers), typeof(SfNumericTextBox), Parsers.Double);

        private bool _showingValue;

        public SfNumericTextBox()
        {
            Keyboard = Keyboard.Numeric;
            TextChanged += (s, e) => OnTextEdited(e.NewTextValue);
            Completed += (s, e) =>
            {
                ShowValue();
                var command = ReturnCommand;
                if (command != null && command.CanExecute(Value))
                    command.Execute(Value);
            };
            Unfocused += (s, e) => ShowValue();
        }

        public event EventHandler<ValueEventArgs> ValueChanged;

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public bool AllowNull { get => (bool)GetValue(AllowNullProperty); set => SetValue(AllowNullProperty, value); }

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

        public decimal Maximum { get => (decimal)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public decimal Minimum { get => (decimal)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public int MaximumNumberDecimalDigits { get => (int)GetValue(MaximumNumberDecimalDigitsProperty); set => SetValue(MaximumNumberDecimalDigitsProperty, value); }

        /// <summary>
        /// Run with the value when the user presses return.
        /// </summary>
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }

        public Parsers ParserMode { get => (Parsers)GetValue(ParserModeProperty); set => SetValue(ParserModeProperty, value); }

        private void OnTextEdited(string text)
        {
            if (_showingValue)
                return;

            if (string.IsNullOrWhiteSpace(text))
            {
                SetValueFromText(AllowNull ? null : Box(0m));
                return;
            }

            if (!decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out var number)
                && !decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return;

            number = Math.Min(Math.Max(number, Minimum), Maximum);
            number = Math.Round(number, Math.Max(0, Math.Min(MaximumNumberDecimalDigits, 28)), MidpointRounding.AwayFromZero);
            SetValueFromText(Box(number));
        }

        private void SetValueFromText(object value)
        {
            _showingValue = true;
            try
            {
                Value = value;
            }
            finally
            {
                _showingValue = false;
            }
        }

        private object Box(decimal number)
        {
            return ParserMode == Parsers.Decimal ? (object)number : (double)number;
        }

        private void OnValueChanged(object oldValue, object newValue)
        {
            if (!_showingValue)
                ShowValue();
            if (!Equals(oldValue, newValue))
                ValueChanged?.Invoke(this, new ValueEventArgs(newValue));
        }

        private void ShowValue()
        {
            var value = Value;
            string text;
            if (value == null)
                text = string.Empty;
            else
            {
                try
                {
                    var number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    text = Math.Round(number, Math.Max(0, Math.Min(MaximumNumberDecimalDigits, 28)), MidpointRounding.AwayFromZero)
                        .ToString("0.############################", CultureInfo.CurrentCulture);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    text = Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }

            if (Text == text)
                return;
            _showingValue = true;
            try
            {
                Text = text;
            }
            finally
            {
                _showingValue = false;
            }
        }
    }
}

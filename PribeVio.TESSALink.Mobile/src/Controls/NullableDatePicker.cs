using System;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// A DatePicker whose value may be empty: NullableDate is null until the user picks a date,
    /// and the picker shows no date text while it is null.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay, propertyChanged: OnNullableDateChanged);

        private string _format;

        public NullableDatePicker()
        {
            _format = Format;
            DateSelected += (sender, e) =>
            {
                if (NullableDate?.Date != e.NewDate.Date)
                {
                    NullableDate = e.NewDate;
                }
            };
            ShowDate();
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // A user-set Format is remembered so it comes back once a date is chosen.
            if (propertyName == FormatProperty.PropertyName && Format != " ")
            {
                _format = Format;
            }
        }

        private static void OnNullableDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NullableDatePicker)bindable).ShowDate();
        }

        private void ShowDate()
        {
            if (NullableDate.HasValue)
            {
                Format = _format;
                Date = NullableDate.Value.Date;
            }
            else
            {
                // A blank format hides the placeholder date.
                Format = " ";
            }
        }
    }
}

// Stands in for Syncfusion.SfCalendar.XForms.SfCalendar and MonthViewSettings of the Syncfusion.Xamarin.SfCalendar package.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class MonthViewSettings : BindableObject
    {
        /// <summary>
        /// This stub stores these colors but never reads them, so setting them changes nothing on
        /// screen. Syncfusion's calendar uses them to paint the date cells of its month view.
        /// </summary>
        public static readonly BindableProperty TodaySelectionBackgroundColorProperty =
            BindableProperty.Create(nameof(TodaySelectionBackgroundColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty DateSelectionColorProperty =
            BindableProperty.Create(nameof(DateSelectionColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public Color TodaySelectionBackgroundColor
        {
            get { return (Color)GetValue(TodaySelectionBackgroundColorProperty); }
            set { SetValue(TodaySelectionBackgroundColorProperty, value); }
        }

        public Color DateSelectionColor
        {
            get { return (Color)GetValue(DateSelectionColorProperty); }
            set { SetValue(DateSelectionColorProperty, value); }
        }
    }

    /// <summary>
    /// A month calendar to pick a date, built on a Xamarin.Forms <see cref="DatePicker"/>.
    /// <see cref="SelectedDate"/> is null until a date is picked; picking keeps the time of day of
    /// the date selected before.
    /// </summary>
    public class SfCalendar : ContentView
    {
        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfCalendar)b).ShowDate());

        public static readonly BindableProperty MonthViewSettingsProperty =
            BindableProperty.Create(nameof(MonthViewSettings), typeof(MonthViewSettings), typeof(SfCalendar), null,
                defaultValueCreator: b => new MonthViewSettings());

        private readonly DatePicker _picker = new DatePicker();
        private bool _showing;

        public SfCalendar()
        {
            _picker.DateSelected += (s, e) =>
            {
                if (_showing)
                    return;
                var previous = SelectedDate;
                SelectedDate = e.NewDate.Date + (previous?.TimeOfDay ?? TimeSpan.Zero);
            };
            Content = _picker;
            ShowDate();
        }

        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }

        public MonthViewSettings MonthViewSettings { get => (MonthViewSettings)GetValue(MonthViewSettingsProperty); set => SetValue(MonthViewSettingsProperty, value); }

        private void ShowDate()
        {
            _showing = true;
            try
            {
                _picker.Date = (SelectedDate ?? DateTime.Today).Date;
            }
            finally
            {
                _showing = false;
            }
        }
    }
}

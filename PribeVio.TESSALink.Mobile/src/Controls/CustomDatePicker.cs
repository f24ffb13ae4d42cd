/*
 * Shows a three-column month, day and year picker built on the Syncfusion SfPicker and exposes the
 * chosen value as a bindable nullable DateTime. The constructor fills the columns as lists of
 * strings and hands them to the picker as ItemsSource. When OK is pressed, the handler queues a
 * rebuild of the day column for the chosen month and year, then turns the three strings back into
 * a DateTime and stores it in SelectedDate. Assigning null through the SelectedDate setter moves
 * the wheels to today instead. Months maps each three-letter label back to the full month name so
 * the label can be parsed into a month number.
 */
using PribeVio.TESSALink.Model.FormTemplates;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// Custom control for handling DateTime fields.
    /// </summary>
    /// <seealso cref="Syncfusion.SfPicker.XForms.SfPicker" />
    public class CustomDatePicker : SfPicker
    {
        /// <summary>
        /// The form field type property
        /// </summary>
        public static readonly BindableProperty FormFieldTypeProperty = BindableProperty.Create("FormFieldType", typeof(FormFieldType?), typeof(CustomDatePicker), null, BindingMode.TwoWay, null, null, null, null);

        /// <summary>
        /// The selected date property
        /// </summary>
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create("SelectedDate", typeof(DateTime?), typeof(CustomDatePicker), null, BindingMode.TwoWay, null, null, null, null);

        /// <summary>The update binding.</summary>
        private bool updateBinding;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDatePicker"/> class.
        /// </summary>
        public CustomDatePicker()
        {
            // All five collections must exist before PopulateDateCollection fills them; Date then
            // holds the Month, Day and Year lists as its columns.
            Months = new Dictionary<string, string>();
            Date = new ObservableCollection<object>();
            Day = new ObservableCollection<object>();
            Month = new ObservableCollection<object>();
            Year = new ObservableCollection<object>();
            this.PopulateDateCollection();
            // The picker shows one column per entry of Date, so the month, day, year order fixes
            // the indices 0, 1 and 2 read back in UpdateDays and the OK handler.
            this.ItemsSource = Date;
            // Within this class SelectedDate is written only from this handler or by callers;
            // turning the wheels alone does not change it.
            this.OkButtonClicked += CustomDatePicker_OkClicked;

            // Header labels follow the same month, day, year order as the columns in Date.
            Headers = new ObservableCollection<string>() { "Month", "Day", "Year" };
            this.HeaderText = "Date Picker";
            this.ColumnHeaderText = Headers;
            this.ShowFooter = true;
            this.ShowHeader = true;
            this.ShowColumnHeader = true;
            // Goes through the property setter, whose null branch selects today in the wheels; it
            // runs after the columns are built so today's strings are already in them.
            SelectedDate = null;

        }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public ObservableCollection<object> Date { get; set; }
        /// <summary>
        /// Gets or sets the type of the form field.
        /// </summary>
        /// <value>
        /// The type of the form field.
        /// </value>
        public FormFieldType? FormFieldType
        {
            get { return (FormFieldType?)GetValue(FormFieldTypeProperty); }
            set { SetValue(FormFieldTypeProperty, value); }
        }
        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        /// <value>
        /// The headers.
        /// </value>
        public ObservableCollection<string> Headers { get; set; }
        /// <summary>
        /// Gets or sets the selected date.
        /// </summary>
        /// <value>
        /// The selected date.
        /// </value>
        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set
            {
                // Null and 1 January 1990, the first date the columns offer, are handled alike:
                // the wheels show today but the stored value is null. Bindings and SetValue calls
                // go straight to the bindable property and skip this setter, so only code that
                // assigns the CLR property reaches this branch.
                if (!value.HasValue || value == new DateTime(1990, 1, 1))
                {

                    ObservableCollection<object> todaySelection = new ObservableCollection<object>();
                    // Today's selection is built from the same kinds of strings the columns hold,
                    // e.g. day 5 of month 3 in an English culture gives "Mar" and "05", followed
                    // by the year string, so the picker can match each item.
                    todaySelection.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Date.Month).Substring(0, 3));

                    // Days below 10 get a leading zero to match the day column entries, e.g. 7
                    // becomes "07".
                    if (DateTime.Now.Date.Day < 10)
                        todaySelection.Add("0" + DateTime.Now.Date.Day.ToString());
                    else
                        todaySelection.Add(DateTime.Now.Date.Day.ToString());
                    todaySelection.Add(DateTime.Now.Date.Year.ToString());
                    updateBinding = false;
                    this.SelectedItem = todaySelection;
                    // The stored value stays null after this, so a bound view model sees no date
                    // even though the wheels show today.
                    SetValue(SelectedDateProperty, null);
                }
                else
                    SetValue(SelectedDateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the day.
        /// </summary>
        /// <value>
        /// The day.
        /// </value>
        internal ObservableCollection<object> Day { get; set; }

        /// <summary>
        /// Gets or sets the month.
        /// </summary>
        /// <value>
        /// The month.
        /// </value>
        internal ObservableCollection<object> Month { get; set; }
        /// <summary>
        /// Gets or sets the months.
        /// </summary>
        /// <value>
        /// The months.
        /// </value>
        internal Dictionary<string, string> Months { get; set; }

        /// <summary>
        /// Gets or sets the year.
        /// </summary>
        /// <value>
        /// The year.
        /// </value>
        internal ObservableCollection<object> Year { get; set; }

        /// <summary>
        /// Updates the days.
        /// </summary>
        /// <param name="Date">The date.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        public void UpdateDays(ObservableCollection<object> Date, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            // The rebuild is queued to the main thread because it edits the picker's ItemsSource
            // and SelectedItem, so it may run after the OK handler has already read e.NewValue.
            Device.BeginInvokeOnMainThread(() =>
                {
                    // Only acts while Date still has its three columns.
                    if (Date.Count == 3)
                    {
                        bool updateday = false;
                        //Check for change in month/year
                        if (e.OldValue != null && e.NewValue != null && ((e.OldValue as ObservableCollection<object>).Count) == 3 && ((e.NewValue as ObservableCollection<object>).Count) == 3)
                        {
                            //Check the changes has to happen in month/year
                            if (!object.Equals((e.OldValue as IList)[0], (e.NewValue as IList)[0]))
                                updateday = true;
                            // Index 0 is the month and index 2 the year; a change to the day alone
                            // leaves the day column as it is.
                            if (!object.Equals((e.OldValue as IList)[2], (e.NewValue as IList)[2]))
                                updateday = true;
                        }
                        if (updateday)
                        {
                            ObservableCollection<object> days = new ObservableCollection<object>();
                            // The three-letter label is looked up in Months and parsed with
                            // "MMMM", e.g. "Feb" gives "February" and then 2 in an English
                            // culture.
                            int month = DateTime.ParseExact(Months[(e.NewValue as IList)[0].ToString()], "MMMM", CultureInfo.CurrentCulture).Month;
                            int year;
                            year = int.Parse((e.NewValue as IList)[2].ToString());

                            // Builds the zero-padded day list for that month, e.g. month 2 of 2024
                            // gives "01" through "29".
                            for (int i = 1; i <= (DateTime.DaysInMonth(year, month)); i++)
                            {
                                if (i < 10)
                                {
                                    days.Add("0" + i.ToString());
                                }
                                else
                                {
                                    days.Add(i.ToString());
                                }
                            }


                            // Copies the new selection so its day entry can be changed without
                            // touching e.NewValue.
                            ObservableCollection<object> temp = new ObservableCollection<object>();
                            foreach (var dt in e.NewValue as IList)
                            {
                                temp.Add(dt);
                            }

                            if (days.Count > 0)
                            {
                                // Swaps the day column in place at index 1, leaving the month and
                                // year columns where they are.
                                Date.RemoveAt(1);
                                Date.Insert(1, days);
                            }

                            // If the chosen day is missing from the new list, e.g. "31" after
                            // moving to a 30-day month, the last day of that list is selected
                            // instead.
                            if ((Date[1] as IList).Contains(temp[1]))
                                SelectedItem = temp;
                            else
                            {
                                temp[1] = (Date[1] as IList)[(Date[1] as IList).Count - 1];
                                SelectedItem = temp;
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Custom picker OnOk clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CustomDatePicker_OkClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            //Update the days based on month and year change inside picker
            this.UpdateDays(this.Date, e);

            if (e.NewValue != null)
            {
                IList value = e.NewValue as IList;
                // Only a three-item selection is converted; any other shape leaves SelectedDate
                // unchanged.
                if (value != null && value.Count == 3)
                {
                    int month = DateTime.ParseExact(Months[(e.NewValue as IList)[0].ToString()], "MMMM", CultureInfo.CurrentCulture).Month;
                    int day = int.Parse((e.NewValue as IList)[1].ToString());
                    int year;
                    year = int.Parse((e.NewValue as IList)[2].ToString());
                    // Any exception from building or parsing the date is caught here, leaving
                    // SelectedDate as it was.
                    try
                    {

                        // Clamps the day to the month's length, e.g. day 31 in month 4 becomes 30,
                        // since the queued day-column rebuild may not have run yet and the OK
                        // value can still carry a day the month lacks.
                        day = Math.Min(day, DateTime.DaysInMonth(year, month));
                        // With a date format preference, the date is formatted and parsed back
                        // with that same pattern, so any component the pattern leaves out comes
                        // back at its default; with no preference the built date is stored as is.
                        var dateFormatPreference = App.CurrentSessionService.GetDateFormatPreference();
                        if (dateFormatPreference != null && !string.IsNullOrEmpty(dateFormatPreference.GeneralDateFormat))
                        {
                            var formattedDate = new DateTime(year, month, day).ToString(dateFormatPreference.GeneralDateFormat);
                            this.SelectedDate = DateTime.ParseExact(formattedDate, dateFormatPreference.GeneralDateFormat, CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            this.SelectedDate = new DateTime(year, month, day);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Populates the date collection.
        /// </summary>
        private void PopulateDateCollection()
        {
            int years;

            // Months is keyed by the first three letters of each month name in the current
            // culture; if two names share those letters, only the first goes into Months while
            // Month still lists both labels.
            for (int month = 1; month < 13; month++)
            {
                if (!Months.ContainsKey(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month).Substring(0, 3)))
                    Months.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month).Substring(0, 3), CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month));
                Month.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month).Substring(0, 3));
            }



            // The year column holds the strings "1990" through "2049".
            for (years = 1990; years < 2050; years++)
            {
                Year.Add(years.ToString());
            }

            var SampleDay = 1;
            // The first day column uses the length of the current month; UpdateDays replaces it
            // when the month or year changes.
            while (SampleDay <= DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month))
            {
                if (SampleDay < 10)
                {
                    Day.Add("0" + SampleDay.ToString());
                }
                else
                {
                    Day.Add(SampleDay.ToString());
                }
                SampleDay++;
            }
            // The order in which these are added fixes the column indices used everywhere else.
            Date.Add(Month);
            Date.Add(Day);
            Date.Add(Year);
        }
    }
}

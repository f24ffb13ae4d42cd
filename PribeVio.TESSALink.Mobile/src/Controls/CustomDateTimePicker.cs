/*
 * Shows a five-column month, day, year, hour and minute picker built on the Syncfusion SfPicker
 * and exposes the chosen moment as a bindable nullable DateTime. The constructor fills the columns
 * as lists of strings and sets them as the picker's ItemsSource. When OK is pressed, the handler
 * queues a rebuild of the day column for the chosen month and year, then parses all five strings
 * into a DateTime stored in SelectedDate. Assigning null through the SelectedDate setter moves the
 * wheels to the current date and time instead. Months maps three-letter labels back to full month
 * names so they can be parsed into month numbers.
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
    public class CustomDateTimePicker : SfPicker
    {
        /// <summary>The selected date property.</summary>
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create("SelectedDate", typeof(DateTime?), typeof(CustomDatePicker), null, BindingMode.TwoWay, null, null, null, null);

        /// <summary>The form field type property.</summary>
        public static readonly BindableProperty FormFieldTypeProperty = BindableProperty.Create("FormFieldType", typeof(FormFieldType?), typeof(CustomDatePicker), null, BindingMode.TwoWay, null, null, null, null);

        /// <summary>The update binding.</summary>
        private bool updateBinding;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDateTimePicker"/> class.
        /// </summary>
        public CustomDateTimePicker()
        {
            // Every collection is created before PopulateDateCollection fills them; Date becomes
            // the list of the five column lists.
            Months = new Dictionary<string, string>();
            Date = new ObservableCollection<object>();
            Day = new ObservableCollection<object>();
            Month = new ObservableCollection<object>();
            Year = new ObservableCollection<object>();
            Hour = new ObservableCollection<object>();
            Minute = new ObservableCollection<object>();
            this.PopulateDateCollection();
            // The picker shows one column per entry of Date, so indices 0 to 4 stand for month,
            // day, year, hour and minute in UpdateDays and the OK handler.
            this.ItemsSource = Date;
            // Within this class SelectedDate is written only from this handler or by callers;
            // turning the wheels alone does not change it.
            this.OkButtonClicked += CustomDateTimePicker_OkClicked;

            // The header labels must stay in the same order as the columns added in
            // PopulateDateCollection.
            Headers = new ObservableCollection<string>() { "Month", "Day", "Year", "Hour", "Minute" };
            this.HeaderText = "Date Time Picker";
            this.ColumnHeaderText = Headers;
            this.ShowFooter = true;
            this.ShowHeader = true;
            this.ShowColumnHeader = true;
            // Runs the setter's null branch after the columns exist, so the wheels start at the
            // current date and time while the stored value stays null.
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
                // Null and 1 January 1990 at midnight are treated alike: the wheels show now and
                // the stored value is null. Bindings and SetValue calls skip this CLR setter, so
                // only direct assignments in code reach this branch.
                if (!value.HasValue || value == new DateTime(1990, 1, 1))
                {

                    ObservableCollection<object> todaySelection = new ObservableCollection<object>();
                    // The selection is built from strings shaped like the column items, e.g. month
                    // 3, day 5, hour 9, minute 4 in an English culture gives "Mar", "05", the
                    // year, "09" and "04".
                    todaySelection.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Date.Month).Substring(0, 3));

                    if (DateTime.Now.Date.Day < 10)
                        todaySelection.Add("0" + DateTime.Now.Date.Day.ToString());
                    else
                        todaySelection.Add(DateTime.Now.Date.Day.ToString());
                    todaySelection.Add(DateTime.Now.Date.Year.ToString());

                    // Hours and minutes below 10 get a leading zero to match the "00" to "23" and
                    // "00" to "59" column entries.
                    if (DateTime.Now.Hour < 10)
                        todaySelection.Add("0" + DateTime.Now.Hour.ToString());
                    else
                        todaySelection.Add(DateTime.Now.Hour.ToString());

                    if (DateTime.Now.Minute < 10)
                        todaySelection.Add("0" + DateTime.Now.Minute.ToString());
                    else
                        todaySelection.Add(DateTime.Now.Minute.ToString());


                    updateBinding = false;
                    this.SelectedItem = todaySelection;
                    // SelectedItem now points at the current moment, yet SelectedDate stays null
                    // until OK is pressed or a value is assigned.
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
        /// Gets or sets the hour.
        /// </summary>
        /// <value>
        /// The hour.
        /// </value>
        internal ObservableCollection<object> Hour { get; set; }
        /// <summary>
        /// Gets or sets the minute.
        /// </summary>
        /// <value>
        /// The minute.
        /// </value>
        internal ObservableCollection<object> Minute { get; set; }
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
            // and SelectedItem, so it may run after the OK handler has already used e.NewValue.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Only acts while Date still holds all five columns.
                if (Date.Count == 5)
                {
                    bool updateday = false;
                    //Check for change in month/year
                    if (e.OldValue != null && e.NewValue != null && ((e.OldValue as ObservableCollection<object>).Count) == 5 && ((e.NewValue as ObservableCollection<object>).Count) == 5)
                    {
                        //Check the changes has to happen in month/year
                        if (!object.Equals((e.OldValue as IList)[0], (e.NewValue as IList)[0]))
                            updateday = true;
                        // Only a change at index 0 (month) or 2 (year) rebuilds the days; changes
                        // to day, hour or minute leave the day column alone.
                        if (!object.Equals((e.OldValue as IList)[2], (e.NewValue as IList)[2]))
                            updateday = true;
                    }
                    if (updateday)
                    {
                        ObservableCollection<object> days = new ObservableCollection<object>();
                        // The three-letter label is looked up in Months and parsed with "MMMM",
                        // e.g. "Feb" gives "February" and then 2 in an English culture.
                        int month = DateTime.ParseExact(Months[(e.NewValue as IList)[0].ToString()], "MMMM", CultureInfo.CurrentCulture).Month;
                        int year;
                        year = int.Parse((e.NewValue as IList)[2].ToString());

                        // Builds the zero-padded day list for that month, e.g. month 2 of 2023
                        // gives "01" through "28".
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

                        // Copies all five selected items so the day can be corrected while hour
                        // and minute carry over unchanged.
                        ObservableCollection<object> temp = new ObservableCollection<object>();
                        foreach (var dt in e.NewValue as IList)
                        {
                            temp.Add(dt);
                        }

                        if (days.Count > 0)
                        {
                            // Replaces only the day column at index 1; the year, hour and minute
                            // columns keep their positions.
                            Date.RemoveAt(1);
                            Date.Insert(1, days);
                        }

                        // If the selected day is missing from the new list, e.g. "30" after
                        // switching to month 2 of 2024, it becomes the last entry, "29".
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
        private void CustomDateTimePicker_OkClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            //Update the days based on month and year change inside picker
            this.UpdateDays(this.Date, e);

            if (e.NewValue != null)
            {
                IList value = e.NewValue as IList;
                // Only a five-item selection is converted; any other shape leaves SelectedDate
                // unchanged.
                if (value != null && value.Count == 5)
                {
                    // Month comes from the label through Months; day, year, hour and minute are
                    // parsed from the zero-padded strings, e.g. "07" gives 7.
                    int month = DateTime.ParseExact(Months[(e.NewValue as IList)[0].ToString()], "MMMM", CultureInfo.CurrentCulture).Month;
                    int day = int.Parse((e.NewValue as IList)[1].ToString());
                    int year, hours, minutes;
                    year = int.Parse((e.NewValue as IList)[2].ToString());
                    hours = int.Parse((e.NewValue as IList)[3].ToString());
                    minutes = int.Parse((e.NewValue as IList)[4].ToString());

                    // Any exception while building or parsing the value is caught, so SelectedDate
                    // keeps its previous value.
                    try
                    {
                        // Clamps the day to the month's length, e.g. day 31 in month 6 becomes 30,
                        // because the queued day-column rebuild may not have run yet.
                        day = Math.Min(day, DateTime.DaysInMonth(year, month));
                        // With a preference present, the value is formatted with the preference's
                        // date-time pattern and parsed back with it, so any component that pattern
                        // omits returns at its default; otherwise the built value is stored with
                        // seconds set to zero.
                        var dateFormatPreference = App.CurrentSessionService.GetDateFormatPreference();
                        if (dateFormatPreference != null && !string.IsNullOrEmpty(dateFormatPreference.GeneralDateFormat))
                        {
                            var formattedDate = new DateTime(year, month, day, hours, minutes, 00).ToString(dateFormatPreference.GeneralDateTimeFormat);
                            this.SelectedDate = DateTime.ParseExact(formattedDate, dateFormatPreference.GeneralDateTimeFormat, CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            this.SelectedDate = new DateTime(year, month, day, hours, minutes, 00);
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
            for (int month = 1; month < 13; month++)
            {
                // Months is keyed by the first three letters of each month name in the current
                // culture; if two names share them, Months keeps the first while Month still lists
                // both labels.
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
            // The first day column follows the current month's length until UpdateDays rebuilds it
            // for another month or year.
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
            // The date columns are added first so they take indices 0 to 2, ahead of hour and
            // minute.
            Date.Add(Month);
            Date.Add(Day);
            Date.Add(Year);

            // Hours run "00" to "23" in 24-hour form, matching the hour parsed at index 3.
            for (int hour = 0; hour < 24; hour++)
            {
                if (hour < 10)
                {
                    Hour.Add("0" + hour.ToString());
                }
                else
                {
                    Hour.Add(hour.ToString());
                }
            }

            // Minutes run "00" to "59", matching the minute parsed at index 4.
            for (int minute = 0; minute < 60; minute++)
            {
                if (minute < 10)
                {
                    Minute.Add("0" + minute.ToString());
                }
                else
                {
                    Minute.Add(minute.ToString());
                }
            }
            // Hour and minute become columns 3 and 4, the last of the five.
            Date.Add(Hour);
            Date.Add(Minute);
        }
    }
}

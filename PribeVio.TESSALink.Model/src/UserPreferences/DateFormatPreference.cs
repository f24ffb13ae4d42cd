using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.UserPreferences
{
    /// <summary>
    /// How dates are written for a user: GeneralDateFormat is a .NET format string used by reports
    /// and the app (e.g. "M/d/yyyy"); KendoDateFormat is the same format for the web grids.
    /// GeneralDateTimeFormat writes a date with its time; when none is stored it is the general
    /// date format followed by hours and minutes (e.g. "M/d/yyyy HH:mm").
    /// </summary>
    public class DateFormatPreference : ValueObject
    {
        private string _generalDateFormat;
        private string _generalDateTimeFormat;
        private string _kendoDateFormat;

        [JsonProperty("generalDateFormat")]
        public string GeneralDateFormat
        {
            get { return _generalDateFormat; }
            set { SetProperty(ref _generalDateFormat, value); }
        }

        [JsonProperty("generalDateTimeFormat")]
        public string GeneralDateTimeFormat
        {
            get { return _generalDateTimeFormat ?? (string.IsNullOrEmpty(GeneralDateFormat) ? null : GeneralDateFormat + " HH:mm"); }
            set { SetProperty(ref _generalDateTimeFormat, value); }
        }

        [JsonProperty("kendoDateFormat")]
        public string KendoDateFormat
        {
            get { return _kendoDateFormat; }
            set { SetProperty(ref _kendoDateFormat, value); }
        }
    }
}

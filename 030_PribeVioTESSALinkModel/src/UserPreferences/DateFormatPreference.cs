using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.UserPreferences
{
    /// <summary>
    /// How dates are written for a user: GeneralDateFormat is a .NET format string used by reports
    /// and the app (e.g. "M/d/yyyy"); KendoDateFormat is the same format for the web grids.
    /// </summary>
    public class DateFormatPreference : ValueObject
    {
        private string _generalDateFormat;
        private string _kendoDateFormat;

        [JsonProperty("generalDateFormat")]
        public string GeneralDateFormat
        {
            get { return _generalDateFormat; }
            set { SetProperty(ref _generalDateFormat, value); }
        }

        [JsonProperty("kendoDateFormat")]
        public string KendoDateFormat
        {
            get { return _kendoDateFormat; }
            set { SetProperty(ref _kendoDateFormat, value); }
        }
    }
}

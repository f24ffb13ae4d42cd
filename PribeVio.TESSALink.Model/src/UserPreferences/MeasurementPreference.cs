using PribeVio.Ignite;
using PribeVio.Ignite.Measurements;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.UserPreferences
{
    /// <summary>
    /// The unit chosen for one group of measurements, e.g. pressure shown in PSI.
    /// </summary>
    public class MeasurementPreference : ValueObject
    {
        private MeasurementGroup _group;
        private MeasurementUnit _unit;

        [JsonProperty("group")]
        public MeasurementGroup Group
        {
            get { return _group; }
            set { SetProperty(ref _group, value); }
        }

        [JsonProperty("unit")]
        public MeasurementUnit Unit
        {
            get { return _unit; }
            set { SetProperty(ref _unit, value); }
        }
    }
}

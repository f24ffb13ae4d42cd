using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Schedules
{
    /// <summary>
    /// The changes a mass action makes to the chosen schedules. Only what is filled in is applied:
    /// a start date, a template, and a frequency or warning with both type and unit.
    /// </summary>
    public class MassActionSchedule : ValueObject
    {
        private Interval _frequency;
        private DateTime? _startDate;
        private string _templateId;
        private Interval _warning;

        [JsonProperty("frequency")]
        public Interval Frequency
        {
            get { return _frequency; }
            set { SetProperty(ref _frequency, value); }
        }

        [JsonProperty("startDate")]
        public DateTime? StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }

        [JsonProperty("templateId")]
        public string TemplateId
        {
            get { return _templateId; }
            set { SetProperty(ref _templateId, value); }
        }

        [JsonProperty("warning")]
        public Interval Warning
        {
            get { return _warning; }
            set { SetProperty(ref _warning, value); }
        }
    }
}

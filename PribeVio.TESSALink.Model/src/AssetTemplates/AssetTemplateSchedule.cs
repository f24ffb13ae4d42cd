using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.AssetTemplates
{
    /// <summary>
    /// A schedule an asset template gives to its assets: the form or workflow template to run,
    /// how often and how long before the due date to warn. CustomerIds limits it to assets of
    /// those customers; null means every customer.
    /// </summary>
    public class AssetTemplateSchedule : ValueObject
    {
        private string[] _customerIds;
        private Interval _frequency;
        private string _id;
        private DateTime _startDate;
        private string _templateId;
        private string _tenantId;
        private Interval _warning;

        [JsonProperty("customerIds")]
        public string[] CustomerIds
        {
            get { return _customerIds; }
            set { SetProperty(ref _customerIds, value); }
        }

        /// <summary>
        /// The start date given to asset schedules created from this one: the template
        /// schedule's StartDate, or today when none is set.
        /// </summary>
        [JsonIgnore]
        public DateTime DefaultStartDate
        {
            get { return StartDate == default(DateTime) ? DateTime.UtcNow.Date : StartDate; }
        }

        [JsonProperty("frequency")]
        public Interval Frequency
        {
            get { return _frequency; }
            set { SetProperty(ref _frequency, value); }
        }

        [JsonProperty("id")]
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        [JsonProperty("startDate")]
        public DateTime StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }

        /// <summary>
        /// The form template or workflow template ("workflowTemplate::...") the schedule runs.
        /// </summary>
        [JsonProperty("templateId")]
        public string TemplateId
        {
            get { return _templateId; }
            set { SetProperty(ref _templateId, value); }
        }

        [JsonProperty("tenantId")]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        [JsonProperty("warning")]
        public Interval Warning
        {
            get { return _warning; }
            set { SetProperty(ref _warning, value); }
        }
    }
}

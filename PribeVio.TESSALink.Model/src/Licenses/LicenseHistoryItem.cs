using PribeVio.Ignite;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Licenses
{
    /// <summary>
    /// One period a licence was held: from StartDate to EndDate. Billing counts a licence for a
    /// range when one of its periods lies inside it.
    /// </summary>
    public class LicenseHistoryItem : ValueObject
    {
        private DateTime? _endDate;
        private DateTime? _startDate;

        [JsonProperty("endDate")]
        public DateTime? EndDate
        {
            get { return _endDate; }
            set { SetProperty(ref _endDate, value); }
        }

        [JsonProperty("startDate")]
        public DateTime? StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }
    }
}

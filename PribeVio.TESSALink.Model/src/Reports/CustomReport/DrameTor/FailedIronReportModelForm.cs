/*
 * One failed iron entry, with every field a string except the LastPage flag. It holds
 * identification (number, serial, manufacture, description, WO), the failure date and reason, and
 * FailedFormTemplate. A FailedIronReportModel holds an array of these.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor
{
    public class FailedIronReportModelForm : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("dateFormFailed")]
        public string DateFormFailed { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("failedFormTemplate")]
        public string FailedFormTemplate { get; set; }
        [JsonProperty("failReason")]
        public string FailReason { get; set; }
        [JsonProperty("lastPage")]
        public bool LastPage { get; set; }
        [JsonProperty("manufacture")]
        public string Manufacture { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("serial")]
        public string Serial { get; set; }
        [JsonProperty("wo")]
        public string WO { get; set; }
    }
}

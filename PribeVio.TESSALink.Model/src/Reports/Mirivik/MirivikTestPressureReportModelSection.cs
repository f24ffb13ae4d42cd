/*
 * Represents one named section of the test pressure report whose field list is filtered on read.
 * Fields with a null or empty Result are dropped, and if none remain, the getter returns a single
 * blank field instead.
 */
using PribeVio.TESSALink.Model.Reports.Safety;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.Model.Reports.Mirivik
{
    public class MirivikTestPressureReportModelSection
    {
        private SafetyReportModelField[] _fields;

        [JsonProperty("fields")]
        public SafetyReportModelField[] Fields
        {
            get
            {
                var f = _fields?.Where(n => !string.IsNullOrEmpty(n.Result)).ToArray();
                return null == f || !f.Any() ? new SafetyReportModelField[] { new SafetyReportModelField() } : f;
            }
            set => _fields = value;
        }
        [JsonProperty("sectionName")]
        public string SectionName { get; set; }
    }
}

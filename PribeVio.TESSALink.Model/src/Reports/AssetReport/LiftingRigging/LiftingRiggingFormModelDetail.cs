/*
 * Holds the completed form attached to a lifting and rigging asset: reference numbers, form name,
 * type and result, who performed it, a signature string and the array of sections that make up the
 * form.
 */
using System;
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetReport.LiftingRigging
{
    public class LiftingRiggingFormModelDetail : ValueObject
    {
        #region  Public Properties

        [JsonProperty(PropertyName = "custRefNum")]
        public string CustRefNum { get; set; }

        /// <summary>
        /// DateCompleted is a non-nullable DateTime, so a JSON object without "dateCompleted"
        /// leaves it at DateTime.MinValue, and the value is always written out.
        /// </summary>
        [JsonProperty(PropertyName = "dateCompleted")]
        public DateTime DateCompleted { get; set; }

        [JsonProperty(PropertyName = "formName")]
        public string FormName { get; set; }

        [JsonProperty(PropertyName = "formResult")]
        public string FormResult { get; set; }

        [JsonProperty(PropertyName = "formType")]
        public string FormType { get; set; }

        [JsonProperty(PropertyName = "performedBy")]
        public string PerformedBy { get; set; }

        [JsonProperty(PropertyName = "refNum")]
        public string RefNum { get; set; }

        [JsonProperty(PropertyName = "sections")]
        public LiftingRiggingSectionModelDetail[] Sections { get; set; }

        [JsonProperty(PropertyName = "signature")]
        public string Signature { get; set; }

        #endregion
    }
}

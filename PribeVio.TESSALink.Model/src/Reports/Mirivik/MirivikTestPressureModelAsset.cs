/*
 * Models one asset in the test pressure report and reuses the safety report attribute type for its
 * attribute rows. The attribute list is also exposed as two computed halves. The RFID value is
 * derived from whether any chip ids are present.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Reports.Safety;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace PribeVio.TESSALink.Model.Reports.Mirivik
{
    public class MirivikTestPressureModelAsset : ValueObject
    {
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        [JsonProperty("attributes")]
        public SafetyReportModelAtribute[] Attributes { get; set; }
        /// <summary>
        /// Takes the first half of Attributes, rounded up. With 5 attributes, Math.Ceiling(5 / 2m)
        /// gives 3 here and the remaining 2 in Attributes2; with 0 attributes both halves are
        /// empty. Attributes must be non-null when these getters run.
        /// </summary>
        [JsonProperty("attributes1")]
        public SafetyReportModelAtribute[] Attributes1 => Attributes.Take((int)Math.Ceiling(this.Attributes.Length / (decimal)2)).ToArray();
        [JsonProperty("attributes2")]
        public SafetyReportModelAtribute[] Attributes2 => Attributes.Skip((int)Math.Ceiling(this.Attributes.Length / (decimal)2)).ToArray();
        [JsonProperty("chipIds")]
        public string ChipIds { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("expirationDate")]
        public string ExpirationDate { get; set; }
        [JsonProperty("formDetails")]
        public MirivikTestPressureModelFormDetails FormDetails { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }
        [JsonProperty("manufacturerDate")]
        public string ManufacturerDate { get; set; }
        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }
        [JsonProperty("owner")]
        public string Owner { get; set; }
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }
        /// <summary>
        /// Yes when ChipIds has any text, No when it is null or empty.
        /// </summary>
        [JsonProperty("RFID")]
        public string RFID => string.IsNullOrEmpty(ChipIds) ? "No" : "Yes";
        [JsonProperty("schedule")]
        public string Schedule { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("tags")]
        public string[] Tags { get; set; }
    }
}

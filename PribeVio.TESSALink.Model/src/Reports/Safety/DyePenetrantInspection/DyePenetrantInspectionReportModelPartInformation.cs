using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    /// <summary>
    /// Part details of a dye penetrant form. Dwell time and temperature are free text, with no unit
    /// check.
    /// </summary>
    public class DyePenetrantInspectionReportModelPartInformation
        : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Dwell Time
        /// </summary>
        [JsonProperty("dwellTime")]
        public string DwellTime { get; set; }

        /// <summary>
        /// Heat Treatement 
        /// </summary>
        [JsonProperty("heatTreatment")]
        public string HeatTreatment { get; set; }

        /// <summary>
        /// Material Type
        /// </summary>
        [JsonProperty("material")]
        public string Material { get; set; }

        /// <summary>
        /// Size
        /// </summary>
        [JsonProperty("size")]
        public string Size { get; set; }

        /// <summary>
        /// Surface
        /// </summary>
        [JsonProperty("surface")]
        public string Surface { get; set; }

        /// <summary>
        /// Temperature
        /// </summary>
        [JsonProperty("temperature")]
        public string Temperature { get; set; }

        /// <summary>
        /// Welding Process
        /// </summary>
        [JsonProperty("weldingProcess")]
        public string WeldingProcess { get; set; }

    }
}

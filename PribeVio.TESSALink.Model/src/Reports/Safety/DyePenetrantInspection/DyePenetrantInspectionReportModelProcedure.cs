using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    /// <summary>
    /// Procedure details. Fluorescent, Visible, SolventRemovable and WaterWash are strings, not
    /// bools, so the renderer prints the caller's text as it stands.
    /// </summary>
    public class DyePenetrantInspectionReportModelProcedure
        : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Component Name
        /// </summary>
        [JsonProperty("component")]
        public string Component { get; set; }

        /// <summary>
        /// Drawing Number
        /// </summary>
        [JsonProperty("drawingNo")]
        public string DrawingNo { get; set; }

        /// <summary>
        /// Equipment Type
        /// </summary>
        [JsonProperty("equipmentType")]
        public string EquipmentType { get; set; }

        /// <summary>
        /// Fluorescent
        /// </summary>
        [JsonProperty("fluorescent")]
        public string Fluorescent { get; set; }

        /// <summary>
        /// Installation
        /// </summary>
        [JsonProperty("installation")]
        public string Installation { get; set; }

        /// <summary>
        /// Procedure Number
        /// </summary>
        [JsonProperty("procedureNo")]
        public string ProcedureNo { get; set; }

        /// <summary>
        /// Quantity
        /// </summary>
        [JsonProperty("quantity")]
        public string Quantity { get; set; }

        /// <summary>
        /// Solvent Removable
        /// </summary>
        [JsonProperty("solventRemovable")]
        public string SolventRemovable { get; set; }

        /// <summary>
        /// Specification
        /// </summary>
        [JsonProperty("specification")]
        public string Specification { get; set; }

        /// <summary>
        /// Visible
        /// </summary>
        [JsonProperty("visible")]
        public string Visible { get; set; }

        /// <summary>
        /// Water Wash
        /// </summary>
        [JsonProperty("waterWash")]
        public string WaterWash { get; set; }
    }
}

/*
 * Carries one row of the MiriNor completed-operations report as a flat value object of string
 * auto-properties, each bound to a fixed JSON key. Unlike the other value objects here, it has no
 * backing fields and makes no SetProperty calls, so setting a value is a plain assignment.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.MiriNor
{
    /// <summary>
    /// One completed hose assembly record. Every value is a string, so dates, pressures and
    /// quantities are printed as supplied, with no parsing or validation here.
    /// </summary>
    public class MiriNorCompleteOpsReportForm : ValueObject
    {

        [JsonProperty("assembledBy")]
        public string AssembledBy { get; set; }

        /// <summary>
        /// AssembledDate, OrderDate and TestDate are strings, so their format is whatever the
        /// producer wrote; no culture or time zone conversion happens here.
        /// </summary>
        [JsonProperty("assembledDate")]
        public string AssembledDate { get; set; }

        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }

        [JsonProperty("attachmentMethod")]
        public string AttachmentMethod { get; set; }

        /// <summary>
        /// Upper-case JSON keys such as BP, WP, IDActual and ODActual differ from the camel-case
        /// keys around them. The layout reads them by these exact names, so renaming one blanks
        /// that cell.
        /// </summary>
        [JsonProperty("BP")]
        public string BP { get; set; }

        [JsonProperty("custPO")]
        public string CustPO { get; set; }

        [JsonProperty("elecConductivityStandard")]
        public string ElecConductivityStandard { get; set; }

        [JsonProperty("electricalConductivityTest")]
        public string ElectricalConductivityTest { get; set; }

        [JsonProperty("fittingA")]
        public string FittingA { get; set; }

        [JsonProperty("fittingB")]
        public string FittingB { get; set; }

        [JsonProperty("heldFor")]
        public string HeldFor { get; set; }

        [JsonProperty("hoseStandard")]
        public string HoseStandard { get; set; }

        [JsonProperty("hoseType")]
        public string HoseType { get; set; }

        [JsonProperty("hydrostaticPressureTestStandard")]
        public string HydrostaticPressureTestStandard { get; set; }

        [JsonProperty("hydrostaticTest")]
        public string HydrostaticTest { get; set; }

        /// <summary>
        /// IDActual and ODActual keep their upper-case keys, unlike the camel-case keys beside
        /// them; the property names match the keys exactly.
        /// </summary>
        [JsonProperty("IDActual")]
        public string IDActual { get; set; }

        [JsonProperty("invoiceNumber")]
        public string InvoiceNumber { get; set; }

        [JsonProperty("length")]
        public string Length { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("manufacturerBatch")]
        public string ManufacturerBatch { get; set; }

        [JsonProperty("material")]
        public string Material { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("ODActual")]
        public string ODActual { get; set; }

        [JsonProperty("orderDate")]
        public string OrderDate { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("ownerAddress")]
        public string OwnerAddress { get; set; }

        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        /// <summary>
        /// Quantity, Length and TestPressure are text too, so "10" and "10 pcs" both pass through
        /// unchanged, and nothing here sums or compares them.
        /// </summary>
        [JsonProperty("quantity")]
        public string Quantity { get; set; }

        [JsonProperty("shipTo")]
        public string ShipTo { get; set; }

        [JsonProperty("testChart")]
        public string TestChart { get; set; }

        [JsonProperty("testDate")]
        public string TestDate { get; set; }

        [JsonProperty("testedBy")]
        public string TestedBy { get; set; }

        [JsonProperty("testPressure")]
        public string TestPressure { get; set; }

        [JsonProperty("WP")]
        public string WP { get; set; }
    }
}

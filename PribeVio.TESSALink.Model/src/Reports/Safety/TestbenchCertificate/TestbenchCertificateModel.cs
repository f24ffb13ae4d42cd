/*
 * Describes a certificate for one asset's test bench run. The top model holds the asset, an array
 * of EnhancedTestBenchCycle entries, header and footer images, a title, the report date, the
 * user's name and signature, and page-numbering flags. The asset carries its identity, its chip
 * IDs as one string, attribute rows with a unit of measure, and form details. The form details
 * give order and PO numbers, who performed the test, the test bench, chart and test number, and
 * the field results. Every member is a plain settable property with a JSON key, and nothing is
 * computed, so the output holds exactly what the caller sets.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.TestbenchCertificate
{
    public class TestbenchCertificateModel : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("assetDetails")]
        public TestbenchCertificateModelAsset AssetDetails { get; set; }

        [JsonProperty("enhancedTestBenchCycle")]
        public EnhancedTestBenchCycle[] EnhancedTestBenchCycle { get; set; }

        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }

        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }

        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }

        [JsonProperty("reportTitle")]
        public string ReportTitle { get; set; }

        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }

        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("userSignature")]
        public string UserSignature { get; set; }
    }

    /// <summary>
    /// Owns the nested Attributes array and FormDetails object, so the certificate serializes as
    /// one tree.
    /// </summary>
    public class TestbenchCertificateModelAsset : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        [JsonProperty("attributes")]
        public TestbenchCertificateModelAtribute[] Attributes { get; set; }
        [JsonProperty("chipIds")]
        public string ChipIds { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("formDetails")]
        public TestbenchCertificateModelFormDetails FormDetails { get; set; }
        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }
        [JsonProperty("owner")]
        public string Owner { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
    }
    /// <summary>
    /// Each attribute pairs a description with its data value and unit (Uom).
    /// </summary>
    public class TestbenchCertificateModelAtribute : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("data")]
        public string Data { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("uom")]
        public string Uom { get; set; }
    }
    /// <summary>
    /// Unlike the other classes here, this one does not derive from PribeVio.Ignite.ValueObject.
    /// </summary>
    public class TestbenchCertificateModelField
    {
        [JsonProperty("fieldDescription")]
        public string FieldDescription { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }
        /// <summary>
        /// Each field carries its section name, so the flat Fields array still records which
        /// section a result came from.
        /// </summary>
        [JsonProperty("sectionName")]
        public string SectionName { get; set; }
    }
    public class TestbenchCertificateModelFormDetails : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("custPONumber")]
        public string CustPONumber { get; set; }
        [JsonProperty("fields")]
        public TestbenchCertificateModelField[] Fields { get; set; }
        [JsonProperty("formName")]
        public string FormName { get; set; }
        /// <summary>
        /// FormResult is a free string here, with no enum constraint on its value.
        /// </summary>
        [JsonProperty("formResult")]
        public string FormResult { get; set; }
        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }
        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }
        [JsonProperty("testbench")]
        public string Testbench { get; set; }
        [JsonProperty("testChart")]
        public string TestChart { get; set; }
        [JsonProperty("testNumber")]
        public string TestNumber { get; set; }
    }
}

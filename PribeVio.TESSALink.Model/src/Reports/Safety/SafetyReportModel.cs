/*
 * Holds the data for the safety report: a JSON tree that runs from report-level settings through
 * assets and their attributes to one completed form, split into sections and fields. Alongside it
 * sit XML-mapped classes for a test document made of a header and a list of data points. The JSON
 * classes are property bags named with Newtonsoft JsonProperty, so a consumer reads the quoted
 * names, not the C# names. Several read-only properties are worked out each time they are read:
 * NoDataFound from the asset list, RFID from ChipIds, and AttributesEven and AttributesOdd, which
 * split Attributes by position.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PribeVio.TESSALink.Model.Reports.Safety
{
    /// <summary>
    /// Root of the JSON report data, holding page and header settings and the assets to print.
    /// </summary>
    public class SafetyReportModel : ValueObject
    {
        /// <summary>
        /// Every asset in this array becomes one SafetyReportModelAsset entry in the output, and
        /// NoDataFound is derived from it.
        /// </summary>
        [JsonProperty("assetList")]
        public SafetyReportModelAsset[] AssetList { get; set; }

        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }

        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }

        /// <summary>
        /// True when AssetList is null or has no entries, so the two cases read the same. For
        /// example, an empty array gives true and a one-element array gives false. It has no
        /// setter, so it always follows AssetList.
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound { get { return AssetList == null || AssetList.Length == 0; } }

        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }

        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }

        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }
    }

    /// <summary>
    /// One asset with its descriptive fields, its attribute list and the details of the form
    /// completed against it.
    /// </summary>
    public class SafetyReportModelAsset : ValueObject
    {
        [JsonProperty("assetAttribute1")]
        public string AssetAttribute1 { get; set; }

        [JsonProperty("assetAttribute2")]
        public string AssetAttribute2 { get; set; }

        [JsonProperty("assetAttribute3")]
        public string AssetAttribute3 { get; set; }

        [JsonProperty("assetImage")]
        public string AssetImage { get; set; }

        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }

        /// <summary>
        /// The full attribute list, in order. AttributesEven and AttributesOdd are built from it by
        /// position, so it must be set before either of them is read.
        /// </summary>
        [JsonProperty("attributes")]
        public SafetyReportModelAtribute[] Attributes { get; set; }

        /// <summary>
        /// Attributes at zero-based positions 0, 2, 4 and so on. With five attributes, this gets
        /// positions 0, 2 and 4 and AttributesOdd gets 1 and 3. Together the two hold every
        /// attribute once, and the first one always lands here.
        /// </summary>
        [JsonProperty("attributesEven")]
        public SafetyReportModelAtribute[] AttributesEven
        {
            get
            {
                List<SafetyReportModelAtribute> attributes = new List<SafetyReportModelAtribute>();
                for (int i = 0; i < Attributes.Count(); i++)
                {
                    if (i % 2 == 0)
                    {
                        attributes.Add(Attributes.ElementAt(i));
                    }
                }
                // A new array is built on each read, so changing it does not change Attributes.
                return attributes.ToArray<SafetyReportModelAtribute>();
            }
        }

        /// <summary>
        /// Attributes at zero-based positions 1, 3, 5 and so on. It is empty when there are fewer
        /// than two attributes.
        /// </summary>
        [JsonProperty("attributesOdd")]
        public SafetyReportModelAtribute[] AttributesOdd
        {
            get
            {
                List<SafetyReportModelAtribute> attributes = new List<SafetyReportModelAtribute>();
                for (int i = 0; i < Attributes.Count(); i++)
                {
                    if (i % 2 != 0)
                    {
                        attributes.Add(Attributes.ElementAt(i));
                    }
                }
                return attributes.ToArray<SafetyReportModelAtribute>();
            }
        }

        [JsonProperty("chipIds")]
        public string ChipIds { get; set; }

        [JsonProperty("couplingA")]
        public string CouplingA { get; set; }

        [JsonProperty("couplingB")]
        public string CouplingB { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("formAttchmentImage")]
        public string FormAttchmentImage { get; set; }

        [JsonProperty("formDetails")]
        public SafetyReportModelFormDetails FormDetails { get; set; }

        [JsonProperty("insideDia")]
        public string InsideDia { get; set; }

        [JsonProperty("length")]
        public string Length { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        /// <summary>
        /// Reads "No" when ChipIds is null or empty and "Yes" for any other value, including
        /// whitespace. It has no setter and always follows ChipIds.
        /// </summary>
        [JsonProperty("RFID")]
        public string RFID { get { if (string.IsNullOrEmpty(ChipIds)) { return "No"; } else { return "Yes"; } } }

        [JsonProperty("schedule")]
        public string Schedule { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("tags")]
        public string[] Tags { get; set; }

        [JsonProperty("workingPressure")]
        public string WorkingPressure { get; set; }
    }

    /// <summary>
    /// One attribute line: a description, its value in Data and its unit in Uom.
    /// </summary>
    public class SafetyReportModelAtribute : ValueObject
    {
        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("uom")]
        public string Uom { get; set; }
    }

    /// <summary>
    /// One answered item in a form section, with its result, notes, signature and attachments.
    /// </summary>
    public class SafetyReportModelField
    {
        [JsonProperty("attachment")]
        public string Attachment { get; set; }

        [JsonProperty("attachments")]
        public string[] Attachments { get; set; }

        /// <summary>
        /// Marked JsonIgnore, so it never appears in the serialized report and is only seen by code
        /// that holds the object.
        /// </summary>
        [JsonIgnore]
        public string[] DefaultValues { get; set; }

        [JsonProperty("fieldDescription")]
        public string FieldDescription { get; set; }

        /// <summary>
        /// Also kept out of JSON, like DefaultValues.
        /// </summary>
        [JsonIgnore]
        public bool IsPassFail { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }
    }

    /// <summary>
    /// Header data of the completed form for one asset, plus its content as an ordered list of
    /// sections.
    /// </summary>
    public class SafetyReportModelFormDetails : ValueObject
    {
        [JsonProperty("comments")]
        public string Comments { get; set; }

        [JsonProperty("custPONumber")]
        public string CustPONumber { get; set; }

        [JsonProperty("dateCompleted")]
        public string DateCompleted { get; set; }

        [JsonProperty("formName")]
        public string FormName { get; set; }

        [JsonProperty("formResult")]
        public string FormResult { get; set; }

        [JsonProperty("formType")]
        public string FormType { get; set; }

        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }

        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }

        [JsonProperty("reasonForFailure")]
        public string ReasonForFailure { get; set; }

        /// <summary>
        /// Each section holds its own fields, so the form's content is two levels deep.
        /// </summary>
        [JsonProperty("sections")]
        public SafetyReportModelSection[] Sections { get; set; }
    }

    public class SafetyReportModelSection
    {
        [JsonProperty("fields")]
        public SafetyReportModelField[] Fields { get; set; }

        [JsonProperty("sectionName")]
        public string SectionName { get; set; }
    }

    /// <summary>
    /// The data block of a TestDocument.
    /// </summary>
    [XmlRoot(ElementName = "Data")]
    public class Data
    {

        /// <summary>
        /// XmlElement on a list makes XmlSerializer write each DataPoint as a direct child of Data,
        /// with no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "DataPoint")]
        public List<DataPoint> DataPoint { get; set; }
    }

    /// <summary>
    /// One reading, held as text, with a raw value, a value, a time and a request number.
    /// </summary>
    [XmlRoot(ElementName = "DataPoint")]
    public class DataPoint
    {

        [XmlElement(ElementName = "rawValue1")]
        public string RawValue1 { get; set; }

        [XmlElement(ElementName = "RequestNumber")]
        public string RequestNumber { get; set; }

        [XmlElement(ElementName = "time")]
        public string Time { get; set; }

        [XmlElement(ElementName = "value1")]
        public string Value1 { get; set; }
    }

    /// <summary>
    /// The test header. Every value is a string, including the load, time and rate values, so any
    /// number parsing is left to the code that reads it.
    /// </summary>
    [XmlRoot(ElementName = "header")]
    public class Header
    {

        [XmlElement(ElementName = "assetNumber")]
        public string AssetNumber { get; set; }

        [XmlElement(ElementName = "chipId")]
        public string ChipId { get; set; }

        [XmlElement(ElementName = "DisplacementTareAdjustment")]
        public string DisplacementTareAdjustment { get; set; }

        [XmlElement(ElementName = "DoNotExceed")]
        public string DoNotExceed { get; set; }

        [XmlElement(ElementName = "employeeId")]
        public string EmployeeId { get; set; }

        [XmlElement(ElementName = "employeeName")]
        public string EmployeeName { get; set; }

        [XmlElement(ElementName = "EquipmentInfo")]
        public string EquipmentInfo { get; set; }

        [XmlElement(ElementName = "HideEmptyFieldsOnCertificate")]
        public string HideEmptyFieldsOnCertificate { get; set; }

        [XmlElement(ElementName = "IsEnhanced")]
        public string IsEnhanced { get; set; }

        [XmlElement(ElementName = "PeakLoad")]
        public string PeakLoad { get; set; }

        [XmlElement(ElementName = "ReadsPerSecond")]
        public string ReadsPerSecond { get; set; }

        [XmlElement(ElementName = "TareAdjustment")]
        public string TareAdjustment { get; set; }

        [XmlElement(ElementName = "TargetLoad")]
        public string TargetLoad { get; set; }

        [XmlElement(ElementName = "TargetTime")]
        public string TargetTime { get; set; }

        [XmlElement(ElementName = "testDate")]
        public string TestDate { get; set; }

        [XmlElement(ElementName = "testGUID")]
        public string TestGUID { get; set; }

        [XmlElement(ElementName = "TestMethod")]
        public string TestMethod { get; set; }

        [XmlElement(ElementName = "testNumber")]
        public string TestNumber { get; set; }

        [XmlElement(ElementName = "TotalTime")]
        public string TotalTime { get; set; }
    }

    /// <summary>
    /// Root of the XML test document. XmlSerializer matches element names by case, so "header" and
    /// "Data" must appear exactly as written.
    /// </summary>
    [XmlRoot(ElementName = "TestDocument")]
    public class TestDocument
    {

        [XmlElement(ElementName = "Data")]
        public Data Data { get; set; }

        [XmlElement(ElementName = "header")]
        public Header Header { get; set; }
    }
}

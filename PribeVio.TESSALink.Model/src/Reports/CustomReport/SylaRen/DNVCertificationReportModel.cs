/*
 * Describes the data for a SylaRen DNV certification report as objects that Newtonsoft.Json can
 * serialize. DNVCertificationReportModel carries the header and footer images, the report date,
 * the tenant and user names, two paging flags and FormList. Each DNVCertificationReportModelForm
 * holds one certificate's asset, customer, manufacturer, component and sign-off fields. Every form
 * field is a string and is passed through without parsing.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.SylaRen;

/// <summary>
/// Represents a report model for a DNV certification report.
/// </summary>
public class DNVCertificationReportModel : ValueObject
{
    [JsonProperty("footerImage")]
    public string FooterImage { get; set; } = default!;

    /// <summary>
    /// The array is null until it is assigned, despite default!; NoDataFound handles that case.
    /// </summary>
    [JsonProperty("formList")]
    public DNVCertificationReportModelForm[] FormList { get; set; } = default!;

    [JsonProperty("headerImage")]
    public string HeaderImage { get; set; } = default!;

    /// <summary>
    /// This is recomputed on every read and has no setter, so it cannot drift from FormList. A null
    /// FormList or one of length zero gives true, and a single form gives false.
    /// </summary>
    [JsonProperty("noDataFound")]
    public bool NoDataFound => FormList == null || FormList.Length == 0;

    [JsonProperty("reportDate")]
    public string ReportDate { get; set; } = default!;

    /// <summary>
    /// Both paging flags start as false.
    /// </summary>
    [JsonProperty("showPageNumber")]
    public bool ShowPageNumber { get; set; }

    [JsonProperty("showTotalPages")]
    public bool ShowTotalPages { get; set; }

    [JsonProperty("tenantName")]
    public string TenantName { get; set; } = default!;

    [JsonProperty("userName")]
    public string UserName { get; set; } = default!;

}

/// <summary>
/// Represents a report model for a form in a DNV Certification report.
/// </summary>
public class DNVCertificationReportModelForm : ValueObject
{
    [JsonProperty("activeColourCode")]
    public string? ActiveColourCode { get; set; }

    [JsonProperty("angleOfLegs")]
    public string? AngleOfLegs { get; set; }

    [JsonProperty("assetDescription")]
    public string? AssetDescription { get; set; }

    [JsonProperty("assetModelNumber")]
    public string? AssetModelNumber { get; set; }

    /// <summary>
    /// AssetNumber is the only form member declared non-nullable. Any other form field may be left
    /// null, and it is then written as JSON null.
    /// </summary>
    [JsonProperty("assetNumber")]
    public string AssetNumber { get; set; } = default!;

    [JsonProperty("assetSerialNumber")]
    public string? AssetSerialNumber { get; set; }

    [JsonProperty("birthCertNumber")]
    public string? BirthCertNumber { get; set; }

    [JsonProperty("bowAndPin")]
    public string? BowAndPin { get; set; }

    /// <summary>
    /// The attribute fixes the JSON key as "burstTestNumber", so callers set BusrtTestNumber while
    /// the output uses the attribute's key.
    /// </summary>
    [JsonProperty("burstTestNumber")]
    public string? BusrtTestNumber { get; set; }

    [JsonProperty("completedDate")]
    public string? CompletedDate { get; set; }

    [JsonProperty("countersignedManagerSupervisor")]
    public string? CountersignedManagerSupervisor { get; set; }

    [JsonProperty("customerAddress")]
    public string? CustomerAddress { get; set; }

    [JsonProperty("customerName")]
    public string? CustomerName { get; set; }

    [JsonProperty("dateDueForExamination")]
    public string? DateDueForExamination { get; set; }

    [JsonProperty("diameterOfSlingLegs")]
    public string? DiameterOfSlingLegs { get; set; }

    [JsonProperty("gradeOfWireRope")]
    public string? GradeOfWireRope { get; set; }

    [JsonProperty("lengthOfLegs")]
    public string? LengthOfLegs { get; set; }

    [JsonProperty("manufacturer")]
    public string? Manufacturer { get; set; }

    [JsonProperty("manufacturerAddress")]
    public string? ManufacturerAddress { get; set; }

    [JsonProperty("masterLinkBatchNumber")]
    public string? MasterLinkBatchNumber { get; set; }

    [JsonProperty("masterLinkCertificateNo")]
    public string? MasterLinkCertificateNo { get; set; }

    [JsonProperty("masterLinkSupplierManufacturer")]
    public string? MasterLinkSupplierManufacturer { get; set; }

    [JsonProperty("reelNumber")]
    public string? ReelNumber { get; set; }

    [JsonProperty("referenceStandard")]
    public string? ReferenceStandard { get; set; }

    [JsonProperty("safetyShackleCertificateNo")]
    public string? SafetyShackleCertificateNo { get; set; }

    [JsonProperty("shackleSerialNumber")]
    public string? ShackleSerialNumber { get; set; }

    [JsonProperty("shackleSupplierManufacturer")]
    public string? ShackleSupplierManufacturer { get; set; }

    [JsonProperty("shackleWLL")]
    public string? ShackleWLL { get; set; }

    /// <summary>
    /// The signature and countersign fields are plain strings, and the model does not check or
    /// change what they hold.
    /// </summary>
    [JsonProperty("signatureOfAuthorizedInspector")]
    public string? SignatureOfAuthorizedInspector { get; set; }

    [JsonProperty("slingWLL")]
    public string? SlingWLL { get; set; }

    [JsonProperty("sublinkBatchNumber")]
    public string? SublinkBatchNumber { get; set; }

    [JsonProperty("sublinkCertificateNo")]
    public string? SublinkCertificateNo { get; set; }

    [JsonProperty("sublinkSupplierManufacturer")]
    public string? SublinkSupplierManufacturer { get; set; }

    [JsonProperty("testId")]
    public string? TestId { get; set; }

    [JsonProperty("thisSlingAlsoConformsToTheFollowingStandards")]
    public string? ThisSlingAlsoConformsToTheFollowingStandards { get; set; }

}

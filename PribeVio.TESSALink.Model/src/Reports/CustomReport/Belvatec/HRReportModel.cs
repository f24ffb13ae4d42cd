/*
 * Shapes the data for a Belvatec HR report into objects that Newtonsoft.Json writes under the
 * camelCase keys set by each JsonProperty attribute. HRReportModel is the root: it carries the
 * header and footer images, the report date, the tenant and user names, two paging flags and the
 * asset list. Each HRReportAssetModel holds identifying text for one asset plus six nested stage
 * objects (ControlCalidad, Diagnostico, END, Montaje, PH and Pintura), and each stage has its own
 * ReportName and Result. Every value is text or a flag, and nothing here parses or formats it, so
 * callers must fill the fields before serialization.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.Belvatec;

/// <summary>
/// Represents a report model for a HR report.
/// </summary>
public class HRReportModel : ValueObject
{
    /// <summary>
    /// The default! only silences the nullable warning, so the array is null until it is assigned.
    /// NoDataFound treats a null list and an empty list the same way.
    /// </summary>
    [JsonProperty("assetList")]
    public HRReportAssetModel[] AssetList { get; set; } = default!;

    /// <summary>
    /// The header and footer images are passed through as strings; this model does not encode or
    /// check what they hold.
    /// </summary>
    [JsonProperty("footerImage")]
    public string FooterImage { get; set; } = default!;

    [JsonProperty("headerImage")]
    public string HeaderImage { get; set; } = default!;

    /// <summary>
    /// This is computed on every read and is written to JSON like the other properties. It has no
    /// setter, so deserialization cannot set it and it always follows AssetList. For example, a
    /// null AssetList or one of length 0 gives true, and a length of 3 gives false.
    /// </summary>
    [JsonProperty("noDataFound")]
    public bool NoDataFound => AssetList == null || AssetList.Length == 0;

    /// <summary>
    /// The date is held as a string, so any formatting must be done before it is assigned.
    /// </summary>
    [JsonProperty("reportDate")]
    public string ReportDate { get; set; } = default!;

    /// <summary>
    /// ShowPageNumber and ShowTotalPages are separate flags that both start as false; neither one
    /// depends on the other here.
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
/// Represents a report model for an asset in a HR report.
/// </summary>
public class HRReportAssetModel : ValueObject
{
    [JsonProperty("assetImage")]
    public string? AssetImage { get; set; }

    /// <summary>
    /// The six stage objects are declared non-nullable but still start as null. Nothing in this
    /// file creates them, so each one must be assigned.
    /// </summary>
    [JsonProperty("controlCalidad")]
    public HRReportControlCalidadModel ControlCalidad { get; set; } = default!;

    [JsonProperty("customer")]
    public string? Customer { get; set; }

    [JsonProperty("customerPartNum")]
    public string? CustomerPartNum { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("diagnostico")]
    public HRReportDiagnosticoModel Diagnostico { get; set; } = default!;

    [JsonProperty("district")]
    public string? District { get; set; }

    /// <summary>
    /// The property name is upper-case, but the attribute fixes the JSON key as "end", so renaming
    /// the property leaves the key unchanged.
    /// </summary>
    [JsonProperty("end")]
    public HRReportENDModel END { get; set; } = default!;

    [JsonProperty("finalInspector")]
    public string? FinalInspector { get; set; }

    [JsonProperty("groupId")]
    public string? GroupId { get; set; }

    [JsonProperty("manufacturer")]
    public string? Manufacturer { get; set; }

    /// <summary>
    /// The lower-case property name has no effect on the output, because the attribute supplies the
    /// key "manufacturerPartNumber".
    /// </summary>
    [JsonProperty("manufacturerPartNumber")]
    public string? manufacturerPartNumber { get; set; }

    [JsonProperty("manufacturerSN")]
    public string? ManufacturerSN { get; set; }

    [JsonProperty("montaje")]
    public HRReportMontajeModel Montaje { get; set; } = default!;

    [JsonProperty("ph")]
    public HRReportPHModel PH { get; set; } = default!;

    [JsonProperty("pintura")]
    public HRReportPinturaModel Pintura { get; set; } = default!;

    [JsonProperty("workOrder")]
    public string? WorkOrder { get; set; }

}

/// <summary>
/// Represents a report model for a control calidad report.
/// </summary>
public class HRReportControlCalidadModel
{
    /// <summary>
    /// Unlike the root and asset models, the stage models do not derive from ValueObject. They are
    /// plain classes whose string properties stay null until set.
    /// </summary>
    [JsonProperty("controlCalidadEnd")]
    public string ControlCalidadEnd { get; set; } = default!;

    [JsonProperty("controlCalidadFinalInd")]
    public string ControlCalidadFinalInd { get; set; } = default!;

    /// <summary>
    /// ReportName and Result use the same keys in every stage model, so each stage object is
    /// written with matching reportName and result entries.
    /// </summary>
    [JsonProperty("reportName")]
    public string ReportName { get; set; } = default!;

    [JsonProperty("result")]
    public string Result { get; set; } = default!;

}

/// <summary>
/// Represents a report model for a diagnostic report.
/// </summary>
public class HRReportDiagnosticoModel
{
    [JsonProperty("checkeoCodigos")]
    public string CheckeoCodigos { get; set; } = default!;

    [JsonProperty("compHojaDiagnostico")]
    public string CompHojaDiagnostico { get; set; } = default!;

    /// <summary>
    /// Fotografia is the only nullable member of this model. The other members are declared
    /// non-nullable but still start as null.
    /// </summary>
    [JsonProperty("fotografia")]
    public string? Fotografia { get; set; }

    [JsonProperty("nivelDiagnostico")]
    public string NivelDiagnostico { get; set; } = default!;

    [JsonProperty("numeroZdiag")]
    public string NumeroZdiag { get; set; } = default!;

    [JsonProperty("reportName")]
    public string ReportName { get; set; } = default!;

    [JsonProperty("result")]
    public string Result { get; set; } = default!;

}

/// <summary>
/// Represents a report model for an END report.
/// </summary>
public class HRReportENDModel
{
    [JsonProperty("fechaEnsayo")]
    public string FechaEnsayo { get; set; } = default!;

    [JsonProperty("numeroEnsayo")]
    public string NumeroEnsayo { get; set; } = default!;

    [JsonProperty("reportName")]
    public string ReportName { get; set; } = default!;

    [JsonProperty("result")]
    public string Result { get; set; } = default!;

    [JsonProperty("vigenciaEnd")]
    public string VigenciaEnd { get; set; } = default!;
}

/// <summary>
/// Represents a report model for a montaje report.
/// </summary>
public class HRReportMontajeModel
{
    [JsonProperty("assyCuerpo")]
    public string AssyCuerpo { get; set; } = default!;

    [JsonProperty("coincideEncabezado")]
    public string CoincideEncabezado { get; set; } = default!;

    [JsonProperty("loteAcunadoCuerpoSombrero")]
    public string LoteAcunadoCuerpoSombrero { get; set; } = default!;

    [JsonProperty("numeroOrdem")]
    public string NumeroOrdem { get; set; } = default!;

    [JsonProperty("passaDrift")]
    public string PassaDrift { get; set; } = default!;

    [JsonProperty("reportName")]
    public string ReportName { get; set; } = default!;

    [JsonProperty("result")]
    public string Result { get; set; } = default!;

    [JsonProperty("trimAcunadoCuerpoSombrero")]
    public string TrimAcunadoCuerpoSombrero { get; set; } = default!;

}

/// <summary>
/// Represents a report model for a PH report.
/// </summary>
public class HRReportPHModel
{
    [JsonProperty("maxPressionEnsayo")]
    public string MaxPressionEnsayo { get; set; } = default!;

    /// <summary>
    /// This uses the same "passaDrift" key as HRReportMontajeModel. The two sit in different JSON
    /// objects, so the keys do not collide.
    /// </summary>
    [JsonProperty("passaDrift")]
    public string PassaDrift { get; set; } = default!;

    [JsonProperty("pressionEnsayo")]
    public string PressionEnsayo { get; set; } = default!;

    [JsonProperty("rangoPh")]
    public string RangoPh { get; set; } = default!;

    [JsonProperty("reportName")]
    public string ReportName { get; set; } = default!;

    [JsonProperty("result")]
    public string Result { get; set; } = default!;

    [JsonProperty("seEngrasso")]
    public string SeEngrasso { get; set; } = default!;

    [JsonProperty("temperatura")]
    public string Temperatura { get; set; } = default!;

    [JsonProperty("testChart")]
    public string TestChart { get; set; } = default!;

    [JsonProperty("tiempoEnsayo")]
    public string TiempoEnsayo { get; set; } = default!;

}

/// <summary>
/// Represents a report model for a pintura report.
/// </summary>
public class HRReportPinturaModel
{
    [JsonProperty("indicacionTapaEngrassador")]
    public string IndicacionTapaEngrassador { get; set; } = default!;

    [JsonProperty("medidaPassaje")]
    public string MedidaPassaje { get; set; } = default!;

    [JsonProperty("numeroVueltas")]
    public string NumeroVueltas { get; set; } = default!;

    [JsonProperty("pesoPintado")]
    public string PesoPintado { get; set; } = default!;

    [JsonProperty("pinturaMateriales")]
    public string PinturaMateriales { get; set; } = default!;

    [JsonProperty("reportName")]
    public string ReportName { get; set; } = default!;

    [JsonProperty("result")]
    public string Result { get; set; } = default!;

}

/*
 * Collects fixed event-name strings as const fields of a static class, so callers read them by
 * type name and the class cannot be instantiated. Because they are compile-time constants, each
 * value is copied into every assembly that references it. Editing a value therefore takes effect
 * in those assemblies only after they are rebuilt.
 */
namespace PribeVio.TESSALink.Instrumentation
{
  public static class InstrumentationEventName
  {
    /// <summary>
    /// Most values follow an "Entity - Action" text pattern, and mass actions add a middle "Mass
    /// Action" part, as in "Asset - Mass Action - Add Attachments".
    /// </summary>
    public const string AssetCreateMultiple = "Asset - Create Multiple";
    /// <summary>
    /// Each "Data Import" value has a paired "Data Import Verification" value with the same entity
    /// prefix. Asset, Asset Template, Attribute, Customer, User, Form, Form Template and Location
    /// all come in such pairs, so a new importable entity would follow the same pairing.
    /// </summary>
    public const string AssetDataImport = "Asset - Data Import";
    public const string AssetDataImportVerification = "Asset - Data Import Verification";
    public const string AssetListCreate = "Asset List - Create";
    public const string AssetMassActionAddAssetTemplate = "Asset - Mass Action - Add Asset Template";
    public const string AssetMassActionAddAttachments = "Asset - Mass Action - Add Attachments";
    public const string AssetMassActionAddEcoCircle = "Asset - Mass Action - Add to EcoCircle";
    public const string AssetMassActionEditProperties = "Asset - Mass Action - Edit Properties";
    public const string AssetMassActionReorderAsset = "Asset - Mass Action - Reorder Asset";
    public const string AssetTemplateDataImport = "Asset Template - Data Import";
    public const string AssetTemplateDataImportVerification = "Asset Template - Data Import Verification";
    public const string AssetTemplateMassActionAddAttachments = "Asset Template - Mass Action - Add Attachments";
    public const string AssetTemplateMassActionEditProperties = "Asset Template - Mass Action - Edit Properties";
    public const string AttributeDataImport = "Attribute - Data Import";
    public const string AttributeDataImportVerification = "Attribute - Data Import Verification";
    /// <summary>
    /// This value, the next one and the value of DashboardCerBoard carry no spaces or hyphens, so
    /// they stand outside the "Entity - Action" pattern used by the others.
    /// </summary>
    public const string CertCheck = "CertCheck";
    public const string ConnectedClient = "ConnectedClient";
    public const string CustomerDataImport = "Customer - Data Import";
    public const string CustomerDataImportVerification = "Customer - Data Import Verification";
    public const string UserDataImport = "User - Data Import";
    public const string UserDataImportVerification = "User - Data Import Verification";
    public const string DashboardCerBoard = "DashboardCertBoard";
    public const string FormDataImport = "Form - Data Import";
    public const string FormDataImportVerification = "Form - Data Import Verification";
    public const string FormMassActionExportPDFAttachments = "Form - Mass Action - Export PDF Attachments";
    public const string FormMassActionUpdateCustomerPOandOrderNumber = "Form - Mass Action - Update Customer PO and Order Number";
    public const string FormTemplateDataImport = "Form Template - Data Import";
    public const string FormTemplateDataImportVerification = "Form Template - Data Import Verification";
    public const string GPSCollection = "GPS Collection";
    public const string LocationDataImport = "Location - Data Import";
    public const string LocationDataImportVerification = "Location - Data Import Verification";
    public const string MobileAppUse = "Mobile App Use";
    public const string ReorderCreate = "Reoder - Create";
    public const string ScheduleMassActionAddBlackoutPeriods = "Schedule - Mass Action - Add Blackout Periods";
    public const string ScheduleMassActionRemoveAllBlackoutPeriods = "Schedule - Mass Action - Remove all Blackout Periods";
    public const string ScheduleMassActionUpdateschadules = "Schedule - Mass Action - Update schedules";
    /// <summary>
    /// The reader values split by source into barcode reads and tag reads, giving four values for
    /// two reader kinds.
    /// </summary>
    public const string CyneniaReaderBarcodeRead = "CYNENIA Reader - Barcode Read";
    public const string CyneniaReaderTagRead = "CYNENIA Reader - Tag Read";
    public const string WedgeReaderBarcodeRead = "Wedge Reader - Barcode Read";
    public const string WedgeReaderTagRead = "Wedge Reader - Tag Read";
  }
}

/*
 * Lists metric-name strings as const fields. The class is not static, but consts are reached
 * through the type name, so an instance adds nothing. Values are Title Case words separated by
 * spaces, and like all consts they are compiled into the callers that use them.
 */
namespace PribeVio.TESSALink.Instrumentation
{
  public class InstrumentationMetricName
  {
    public const string AssetCount = "Asset Count";
    public const string AssetTemplateCount = "Asset Template Count";
    public const string AttachmentCount = "Attachment Count";
    public const string AttributeCount = "Attribute Count";
    public const string BarcodeCount = "Barcode Count";
    public const string BlackoutPeriodCount = "Blackout Period Count";
    /// <summary>
    /// The unit, seconds, is stated in both the field name and the value text.
    /// </summary>
    public const string DurationInSeconds = "Duration In Seconds";
    public const string ErrorCount = "Error Count";
    public const string ExportedFileCount = "Exported File Count";
    public const string FailedRecords = "Failed Records";
    public const string FeatureName = "Feature Name";
    public const string FormCount = "Form Count";
    public const string InsertedTagCount = "Inserted Tag Count";
    public const string MobileAppUseCount = "Mobile App Use Count";
    public const string RecordCount = "Record Count";
    public const string RemovedTagCount = "Removed Tag Count";
    public const string ScheduleCount = "Schedule Count";
    public const string TagCount = "Tag Count";
    public const string TotalRecords = "Total Records";
    public const string ValidationError = "Validation Error";
  }
}

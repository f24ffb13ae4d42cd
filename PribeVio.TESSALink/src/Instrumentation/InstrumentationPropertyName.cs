/*
 * Lists property-name strings as const fields. Like the metric names, the values are Title Case
 * and space separated, and they are compiled into callers, so changing one requires those callers
 * to be rebuilt.
 */
namespace PribeVio.TESSALink.Instrumentation
{
  public class InstrumentationPropertyName
  {
    public const string AssetId = "Asset Id";
    public const string AuthenticationProviderId = "Authentication Provider Id";
    public const string ConnectionMode = "Connection Mode";
    public const string Email = "Email";
    public const string Message = "Message";
    public const string MobileVersion = "Mobile Version";
    public const string Operation = "Operation";
    public const string ResultType = "Result Type";
    public const string TenantId = "Tenant Id";
    public const string TenantName = "Tenant Name";
  }
}

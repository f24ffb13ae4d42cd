/*
 * Pairs a service name with its base URI, both held as strings.
 */
namespace PribeVio.TESSALink
{
  public class ServiceUri
  {
    public string ServiceBaseUri { get; set; }
    public string ServiceName { get; set; }
  }
}

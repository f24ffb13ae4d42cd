/*
 * Holds a monolith flag and an array of named service base URIs.
 */
namespace PribeVio.TESSALink
{
  public class ExternalServiceOptions
  {
    public bool IsMonolithService { get; set; }
    public ServiceUri[] ServiceUris { get; set; }
  }

}

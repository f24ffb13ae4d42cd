using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.CertCheck
{
    /// <summary>
    /// Response shape of the cert check result.
    /// </summary>
    public interface IResultOutputMessage : IOutputMessage
    {
    }
}

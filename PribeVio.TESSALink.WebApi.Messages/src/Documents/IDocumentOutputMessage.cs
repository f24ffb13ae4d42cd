using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Documents
{
    /// <summary>
    /// Response shape of the document.
    /// </summary>
    public interface IDocumentOutputMessage : IDocumentMessage, IOutputMessage
    {
    }
}

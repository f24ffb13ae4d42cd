using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Documents;

namespace PribeVio.TESSALink.WebApi.Messages.Documents
{
    /// <summary>
    /// Response shape of the document.
    /// </summary>
    public interface IDocumentOutputMessage : IDocumentMessage, IOutputMessage
    {
    }
}

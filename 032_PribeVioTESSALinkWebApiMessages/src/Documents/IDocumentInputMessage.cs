using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Documents;

namespace PribeVio.TESSALink.WebApi.Messages.Documents
{
    /// <summary>
    /// Request body of the document.
    /// </summary>
    public interface IDocumentInputMessage : IDocumentMessage, IInputMessage
    {
    }
}

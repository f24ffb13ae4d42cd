using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Documents
{
    /// <summary>
    /// Request body of the document.
    /// </summary>
    public interface IDocumentInputMessage : IDocumentMessage, IInputMessage
    {
    }
}

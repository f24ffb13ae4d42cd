using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Documents
{
    /// <summary>
    /// Fields of the document message, shared by its input and output forms.
    /// </summary>
    public interface IDocumentMessage : IMessage
    {
    }
}

using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Documents;

namespace PribeVio.TESSALink.WebApi.Messages.Documents
{
    /// <summary>
    /// Fields of the document message, shared by its input and output forms.
    /// </summary>
    public interface IDocumentMessage : IMessage
    {
        DocumentRevision CurrentRevision { get; set; }
        string Description { get; set; }
        DocumentRevision[] Revisions { get; set; }
    }
}

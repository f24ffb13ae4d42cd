/*
 * Document input with no members of its own; all fields come from DocumentMessage.
 */
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Documents;

namespace PribeVio.TESSALink.WebApi.Messages.Documents
{
    public class DocumentInputMessage : DocumentMessage<DocumentInputMessage>, IDocumentInputMessage
    {
    }
}

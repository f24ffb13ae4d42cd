/*
 * Document with a description, all of its revisions, and the current revision.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Documents
{
    public interface IDocument : IAggregateRoot
    {
        DocumentRevision CurrentRevision { get; }
        string Description { get; }
        DocumentRevision[] Revisions { get; }
    }
}

/*
 * Exposes a document's metadata as a settable string-keyed dictionary, plus a method that takes
 * another dictionary to append.
 */
using System.Collections.Generic;

namespace PribeVio.Ignite.Domain.Synchronization
{
    public interface IDocumentMetadata
    {
        Dictionary<string, object> Metadata { get; set; }

        void AppendMetadata(Dictionary<string, object> metadata);
    }
}

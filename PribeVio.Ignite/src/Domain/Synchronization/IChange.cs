/*
 * Describes a change as a settable list of the document versions it carries.
 */
using System.Collections.Generic;

namespace PribeVio.Ignite.Domain.Synchronization
{
    public interface IChange
    {
        List<DocumentVersion> DocumentRevisions { get; set; }
    }
}

/*
 * Exported file attachment, with a flag telling whether it has been removed.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Export
{
    public interface IExportedFile : IAggregateRoot
    {
        Attachment File { get;  }
        bool Removed { get;  }
    }
}

/*
 * Carries the documents and file references of one synchronization.
 */
namespace PribeVio.Ignite.Domain.Synchronization
{
    public class SynchronizationData
    {
        public IdContentsEntry[] Documents { get; set; }

        public SynchronizationFileInformation[] Files { get; set; }
    }
}

/*
 * Identifies one file by its internal name and the tenant that owns it.
 */
namespace PribeVio.Ignite.Domain.Synchronization
{
    public class SynchronizationFileInformation
    {
        public string FileInternalName { get; set; }
        public string TenantId { get; set; }
    }
}

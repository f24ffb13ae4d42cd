using PribeVio.Ignite;

namespace PribeVio.TESSALink.Domain
{
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        /// <summary>
        /// True for an id that names something (not null or empty).
        /// </summary>
        private bool CheckDomainObject(string domainObjectId)
        {
            return !string.IsNullOrEmpty(domainObjectId);
        }

        /// <summary>
        /// True for a stored entity that is not deleted.
        /// </summary>
        private bool CheckDomainObject(DomainEntity domainObject)
        {
            return domainObject != null && !string.IsNullOrEmpty(domainObject.Id) && !domainObject.IsDeleted;
        }
    }
}

using System.Dynamic;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Domain.Synchronization
{
    public interface ICustomSynchronizationDomainService
    {
        /// <summary>
        /// Saves a change for user and project alongside extra metadata, where user is inferred from <see cref="User"/>
        /// </summary>
        /// <param name="tenantId">The tenant Identifier</param>
        /// <param name="entityId">The entity Identifier</param>
        /// <param name="entity">the domain entity being changed; both internal and custom domain entities are supported</param>
        Task AddCustomChange(string tenantId, string entityId, object entity);

        /// <summary>
        /// Records the first change for a set of documents; the result reports whether it was
        /// recorded.
        /// </summary>
        Task<bool> AddCustomInitialChange(string tenantId, IgniteDocument[] documents);

        /// <summary>
        /// Passing setRemove as true records the document as removed rather than published.
        /// </summary>
        Task AddCustomPublishedDocument(string tenantId, string documentId, ExpandoObject document, bool setRemove = false);

        /// <summary>
        /// Both overloads accept any number of documents and return their versions as an array.
        /// </summary>
        Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params ExpandoObject[] document);

        Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params IgniteDocument[] document);

        /// <summary>
        /// Takes the entity as it was before the change, so the difference can be reported.
        /// </summary>
        Task ReportChangeOnMetadata(string tenantId, string entityId, object domainEntityBeforeChange);
    }
}

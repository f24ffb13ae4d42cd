/*
 * Declares tenant-scoped document operations: create, read, list, search, update, publish, remove,
 * and work with revisions.
 */
using PribeVio.Ignite;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Documents;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.AssetTemplates;

namespace PribeVio.TESSALink.Domain {
    public interface IDocumentDomainService : IDomainService {
        Task<IDocument> CreateNew(string tenantId, IDocument document);
        Task<IDocument> GetById(string tenantId, string id);
        Task<IDocument[]> GetAll(string tenantId);
        Task<IDocument[]> Search(string tenantId, ISearchCriteria<Document> searchCriteria);
        Task<IDocument> Update(string tenantId, string id, IDocument document);
        /// <summary>
        /// Publish takes both the document id and a document body, plus an updateAssets flag that
        /// callers must always supply because it has no default.
        /// </summary>
        Task<IDocument> Publish(string tenantId, string id, bool updateAssets, IDocument document);
        Task RemoveById(string tenantId, string id);
        Task<IDocument> ChangeCurrentRevision(string tenantId, string id, DocumentRevision currentRevision);
        /// <summary>
        /// Asset templates are requested for one document id and one revision id, so a caller has
        /// to name the revision explicitly.
        /// </summary>
        Task<IAssetTemplate[]> GetAssetTemplates(string tenantId, string id, string revisionId);
    }
}

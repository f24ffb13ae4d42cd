/*
 * Declares tenant-scoped exported file records: create, list, criteria search with an optional
 * recursive flag, update, remove by id, and a tenant-wide removal of expired files.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Export;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain {
    public interface IExportedFileDomainService : IDomainService {
        Task<IExportedFile> CreateNew(string tenantId, IExportedFile assetTemplate);
        Task<IExportedFile[]> GetAll(string tenantId);
        Task<IExportedFile[]> Search(string tenantId, ISearchCriteria<ExportedFile> searchCriteria, bool recursive = false);
        Task<IExportedFile> Update(string tenantId, string id, IExportedFile assetTemplate);
        Task RemoveById(string tenantId, string id);
        Task RemoveExpiredFiles(string tenantId);
    }
}

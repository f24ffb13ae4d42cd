/*
 * Keeps records of exported files per tenant and retires them after a fixed age. Records live in
 * the inherited Repository, while the file contents belong to the file domain service and are
 * addressed by the record's File.InternalName. RemoveExpiredFiles deletes the contents of old
 * records and marks them removed through Update, which reloads, merges and saves each record.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Export;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class ExportedFileDomainService : DomainService<ExportedFile>, IExportedFileDomainService
    {
        private readonly IFileDomainService _fileDomainService;
        private readonly ITenantDomainService _tenantDomainService;

        public ExportedFileDomainService(IApplicationContext applicationContext, ITenantDomainService tenantDomainService, IFileDomainService fileDomainService) : base(applicationContext)
        {
            this._fileDomainService = fileDomainService ?? throw new TESSALinkException("fileDomainService");
            this._tenantDomainService = tenantDomainService ?? throw new TESSALinkException("tenantDomainService");
        }

        public async Task<IExportedFile> CreateNew(string tenantId, IExportedFile exportedFile)
        {
            ExportedFile newExportedFile = ExportedFile.CreateNew(tenantId, exportedFile);

            return await Repository.Add(tenantId, newExportedFile);
        }

        public async Task<IExportedFile[]> GetAll(string tenantId)
        {
            string[] hierarchyBranchIds = await this._tenantDomainService.GetHierarchyBranchIds(tenantId);

            // Records with no TenantId are returned for every tenant, alongside those owned by any
            // tenant in the hierarchy branch ids.
            return await Repository.Find(x => x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId));
        }

        public async Task<IExportedFile> GetById(string tenantId, string id)
        {
            return await Repository.FindById(tenantId, id);
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await Repository.Remove(tenantId, id);
        }

        public async Task RemoveExpiredFiles(string tenantId)
        {
            // 720 hours is 30 days, so a run 31 days after a file's creation finds it past the
            // cutoff, while a run at 29 days does not.
            int expirationInHours = 720;
            DateTime expiryDate = DateTime.UtcNow.AddHours(expirationInHours * -1);

            ExportedFile[] allNotRemovedFiles = await Repository.Find(tenantId, x => x.Removed == false);
            // Records without a CreatedDate never count as expired.
            allNotRemovedFiles = allNotRemovedFiles.Where(x => x.CreatedDate.HasValue && x.CreatedDate.Value < expiryDate).ToArray();

            foreach (ExportedFile expiredFile in allNotRemovedFiles)
            {
                // Contents are deleted only if still present, but the record is marked removed
                // either way, so a record whose file is already gone is still retired.
                if (await this._fileDomainService.Exists(tenantId, expiredFile.File.InternalName))
                {
                    await this._fileDomainService.Remove(tenantId, expiredFile.File.InternalName);
                }
                expiredFile.SetRemoved(true);
                
                // Marking goes through this class's Update, and the record itself stays in the
                // repository.
                await this.Update(tenantId, expiredFile.Id, expiredFile);
            }
        }

        public async Task<IExportedFile[]> Search(string tenantId, ISearchCriteria<ExportedFile> searchCriteria, bool recursive = false)
        {
            SearchCriteriaExpressionBuilder<ExportedFile> expression = new SearchCriteriaExpressionBuilder<ExportedFile>()
                .AddSearchCriteria(searchCriteria);

            //we need to use both child and parent tenantids in handling search excludes tenants in op hierarchy
            if (!string.IsNullOrEmpty(tenantId))
            {
                // With a null or empty tenantId no tenant item is added and the search spans all
                // tenants; otherwise the branch ids are joined with Or.
                var tenantIds = (await this._tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();
                expression = expression.AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.In, tenantIds, SearchCriteriaCondition.Or);
            }

            return await Repository.Find(expression.Build());
        }

        public async Task<IExportedFile> Update(string tenantId, string id, IExportedFile exportedFile)
        {
            ExportedFile existingExportedFile = await Repository.FindById(tenantId, id);

            // The incoming record is cast to ExportedFile and merged into the loaded one; the
            // merged entity is what is saved and returned.
            existingExportedFile = existingExportedFile.Update((ExportedFile)exportedFile);

            await Repository.Update(tenantId, existingExportedFile.Id, existingExportedFile);

            return existingExportedFile;
        }
    }
}

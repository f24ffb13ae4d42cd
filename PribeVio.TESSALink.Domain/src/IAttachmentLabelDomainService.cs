/*
 * Declares the attachment label contract, all asynchronous and tenant-scoped. GetByForAsset,
 * GetByForForm and GetBySync each come as a pair: one overload without a flag and one taking an
 * explicit bool. Labels can be created from a bare name or from a full IAttachmentLabel.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.AttachmentLabels;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface IAttachmentLabelDomainService: IDomainService
    {
        /// <summary>
        /// This overload builds from a name string alone; the next takes a complete
        /// IAttachmentLabel.
        /// </summary>
        Task<IAttachmentLabel> CreateNew(string tenantId, string name);
        Task<IAttachmentLabel> CreateNew(string tenantId, IAttachmentLabel attachmentLabel);
        Task Distribute(string tenantId, string[] branchIds, string[] attachmentLabelIds);
        Task<bool> Exists(string tenantId, Expression<Func<AttachmentLabel, bool>> expression);
        Task<IAttachmentLabel[]> GetAll(string tenantId);
        /// <summary>
        /// The flagless overload carries no bool, so the value it filters on is fixed by the
        /// implementation rather than by the caller.
        /// </summary>
        Task<IAttachmentLabel[]> GetByForAsset(string tenantId);
        Task<IAttachmentLabel[]> GetByForAsset(string tenantId, bool isForAsset);
        Task<IAttachmentLabel[]> GetByForForm(string tenantId);
        Task<IAttachmentLabel[]> GetByForForm(string tenantId, bool isForForm);
        Task<IAttachmentLabel> GetById(string tenantId, string id);
        Task<IAttachmentLabel[]> GetByIds(string tenantId, string[] ids);
        Task<IAttachmentLabel[]> GetByName(string tenantId, string name);
        Task<IAttachmentLabel[]> GetBySync(string tenantId);
        Task<IAttachmentLabel[]> GetBySync(string tenantId, bool isSync);
        Task RemoveById(string tenantId, string id);
        /// <summary>
        /// Only the criteria overload offers recursive, which defaults to false.
        /// </summary>
        Task<IAttachmentLabel[]> Search(string tenantId, ISearchCriteria<AttachmentLabel> searchCriteria, bool recursive = false);
        Task<IAttachmentLabel[]> Search(string tenantId, Expression<Func<AttachmentLabel, bool>> expression);
        Task<IAttachmentLabel> Update(string tenantId, string id, IAttachmentLabel attachmentLabel);
    }
}

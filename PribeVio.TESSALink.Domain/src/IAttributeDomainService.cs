/*
 * Declares the attribute contract. Unlike the asset services, most members take no tenant id, and
 * in GetAll and Search the tenantId comes last, is optional and defaults to null.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface IAttributeDomainService: IDomainService
    {
        /// <summary>
        /// This is the only synchronous member of the contract.
        /// </summary>
        void ClearCache();
        Task<IAttribute> CreateNew(IAttribute attribute);
        /// <summary>
        /// onlyOptIn defaults to true, here and in Search.
        /// </summary>
        Task<IAttribute[]> GetAll(bool onlyOptIn = true, string tenantId = null);
        Task<IAttribute> GetById(string id);
        Task<IAttribute[]> GetByIds(string[] ids);
        Task<IAttribute[]> GetByName(string name);
        Task RemoveById(string id);
        Task<IAttribute[]> Search(ISearchCriteria<Attribute> searchCriteria, bool onlyOptIn = true, string tenantId = null);
        /// <summary>
        /// Takes a Form together with asset attributes and returns a Form.
        /// </summary>
        Task<Form> SetAttributesFields(Form form, AssetAttribute[] assetAttributes);
        Task<IAttribute> Update(string id, IAttribute attribute);
    }
}

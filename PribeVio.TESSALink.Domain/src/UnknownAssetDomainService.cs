/*
 * Creates, lists and searches unknown-asset records through the repository inherited from
 * DomainService. Search turns the caller's criteria into a filter expression, then queries every
 * tenant with the criteria's page size and page number.
 */
namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Model.Tenants;
    using PribeVio.TESSALink.Model.UnknownAssets;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public class UnknownAssetDomainService : DomainService<UnknownAsset>, IUnknownAssetDomainService
    {
        public UnknownAssetDomainService(IApplicationContext applicationContext) : base(applicationContext)
        {
        }

        public async Task<IUnknownAsset> CreateNew(IUnknownAsset unknownAsset)
        {
            UnknownAsset unk = UnknownAsset.CreateNew(unknownAsset);
            // The instance returned by Add replaces the local one, so the caller receives what the
            // repository produced.
            unk = await this.Repository.Add(unk, nameof(CreateNew));
          
            return unk;
        }

        public async Task<IUnknownAsset[]> GetAll()
        {
            return await this.Repository.GetAll(nameof(GetAll));
        }

        public async Task<IUnknownAsset[]> Search(ISearchCriteria<UnknownAsset> searchCriteria)
        {
            Expression<System.Func<UnknownAsset, bool>> expression = null;

            // The builder turns the criteria into a predicate, which overwrites the null set just
            // above.
            expression = new SearchCriteriaExpressionBuilder<UnknownAsset>()
                .AddSearchCriteria(searchCriteria).Build();

            // Tenant.Any lifts the tenant restriction, so matches can come from any tenant, one
            // page at a time.
            IUnknownAsset[] assets = await this.Repository.Find(Tenant.Any, expression, searchCriteria.PageSize, searchCriteria.PageNumber, nameof(Search));

            return assets;
        }
    }
}

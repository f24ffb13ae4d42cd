/*
 * Manages a catalog of manufacturer records shared across tenants. The full list is loaded from
 * the repository through GetResultFromCache, and the id, ids, name and search lookups all filter
 * that in-memory array. Each tenant sees only the manufacturers it has opted into, plus those of
 * the distributor tenants it is a customer of. Create, update and remove write to the repository
 * and then clear the cache, so the next read reloads the list. Removal is refused while any
 * non-deleted asset or asset template still references the manufacturer.
 */
namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.AssetTemplates;
    using PribeVio.TESSALink.Model.Manufacturers;
    using PribeVio.TESSALink.Model.Tenants;
    using Microsoft.Extensions.Caching.Memory;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions;
    using Microsoft.Extensions.Options;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public class ManufacturerDomainService : DomainService<Manufacturer>, IManufacturerDomainService
    {
        /// <summary>
        /// Resolved through the proxy for the current application mode. It is used to opt the
        /// tenant into manufacturers and to read the manufacturer ids held by tenants.
        /// </summary>
        private readonly ITenantDomainService _tenantDomainService;

        public ManufacturerDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            //Initialize the Tenant Domain Service
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
        }

        public void ClearCache()
        {
            // Drops the cached list, the same step that runs after every write in this class.
            ClearItemFromCache();
        }

        public async Task<IManufacturer> CreateNew(IManufacturer manufacturer)
        {
            //Create new Manufacturer entity
            Manufacturer newManufacturer = Manufacturer.CreateNew(manufacturer);

            // Check if Manufacturer is already added
            Manufacturer[] exists = await Repository.Find(x => x.Name.ToLower().Trim() == manufacturer.Name.ToLower().Trim(), callerMethodName: nameof(CreateNew));

            // The name match ignores case and surrounding whitespace, so " ABC" and "abc" count as
            // one manufacturer. The existing record is reused and the current tenant is opted into
            // it.
            if (exists.Any())
            {
                // If the Manufacturer exists, associate the Manufacturer to the current Tenant
                await _tenantDomainService.OptInManufacturer(CurrentUser.TenantId, exists.First().Id);
                // If several records match, only the first is used. The cache is not cleared here
                // because no record was added.
                return exists.First();
            }
            else
            {
                // Add new Manufacturer if doesn't exists
                newManufacturer = await Repository.Add(newManufacturer, callerMethodName: nameof(CreateNew));

                // Associate the Manufacturer to the current Tenant            
                await _tenantDomainService.OptInManufacturer(CurrentUser.TenantId, newManufacturer.Id);

                // Clear cache
                ClearItemFromCache();
                return newManufacturer;
            }
        }

        public async Task<IManufacturer[]> GetAll(bool onlyOptIn = true)
        {
            // The cache holds the unfiltered list. Filtering by tenant happens afterward, so one
            // cached load serves both the opt-in and the full views.
            Manufacturer[] allManufacturers = await GetResultFromCache(ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesLarge, async () =>
            {
                //Retrieve results from Repository
               return await Repository.GetAll<string>(x => x.Name.ToLower(), callerMethodName: nameof(GetAll));
            });

            IManufacturer[]? manufacturers;

            //Filter Manufacturers
            if (onlyOptIn)
            {
                var tenant = await _tenantDomainService.GetById(CurrentUser.TenantId);

                if (tenant != null)
                {
                    // A null opt-in list is treated as empty, so the tenant's own ids start at
                    // zero.
                    List<string> ids = tenant.Manufacturers != null ? tenant.Manufacturers.ToList() : new List<string>();

                    if (tenant.CustomerOf != null && tenant.CustomerOf.Any())
                    {
                        //Add Manufacturer Ids from all DISTRIBUTOR Tenants
                        var parentTenants = await _tenantDomainService.GetByIds(tenant.CustomerOf);

                        // Ids from distributor tenants may overlap with the tenant's own. For
                        // example, own ids [A,B] plus a parent's [B,C] give A,B,B,C, which the
                        // Distinct below reduces to A,B,C.
                        foreach (ITenant parentTenant in parentTenants)
                        {
                            if (parentTenant != null && parentTenant.Manufacturers != null && parentTenant.Manufacturers.Any())
                            {
                                ids.AddRange(parentTenant.Manufacturers);
                            }
                        }
                    }

                    manufacturers = allManufacturers
                        .Where(n => ids.Distinct().Contains(n.Id))
                        .ToArray();

                    return manufacturers;
                }
                else
                {
                    // An unknown tenant id yields an empty result rather than an error.
                    return Array.Empty<IManufacturer>();
                }
            }
            else
            {
                manufacturers = allManufacturers;
                return manufacturers;
            }
        }

        public async Task<IManufacturer?> GetById(string id)
        {
            // Uses the full list, so any manufacturer can be found regardless of tenant opt-in.
            // Returns null when the id is absent.
            var manufacturers = await GetAll(onlyOptIn: false);
            return manufacturers.FirstOrDefault(n => n.Id == id);
        }

        public async Task<IManufacturer[]> GetByIds(string[] ids)
        {
            var manufacturers = await GetAll(onlyOptIn: false);
            return manufacturers.Where(n => ids.Contains(n.Id)).ToArray();
        }

        public async Task<IManufacturer[]> GetByName(string name)
        {
            var manufacturers = await GetAll(onlyOptIn: false);
            // Uses the same case- and whitespace-insensitive comparison as CreateNew, so it can
            // return more than one record.
            return manufacturers.Where(n => n.Name.ToLower().Trim() == name.ToLower().Trim()).ToArray();
        }

        public async Task RemoveById(string id)
        {
            // Asset templates are checked only when no live asset refers to this id. References
            // marked IsDeleted do not block removal.
            bool associated = await UnitOfWork.GetRepository<Asset>().Exists(n => n.IsDeleted == false && n.ManufacturerId == id);

            if (!associated)
            {
                associated = await UnitOfWork.GetRepository<AssetTemplate>().Exists(n => n.IsDeleted == false && n.ManufacturerId == id);
            }

            if (associated)
            {
                throw new TESSALinkException("This Manufacturer cannot be deleted because it is associated with one or more dependent records.");
            }

            await Repository.Remove(tenantId: null, entityId: id, callerMethodName: nameof(RemoveById));

            ClearItemFromCache();
        }

        public async Task<IManufacturer[]> Search(ISearchCriteria<Manufacturer> searchCriteria, bool onlyOptIn = true)
        {
            var builder = new SearchCriteriaExpressionBuilder<Manufacturer>();

            Expression<Func<Manufacturer, bool>> filter = builder.AddSearchCriteria(searchCriteria).Build();

            // The built expression is compiled and applied in memory to the cached list, not sent
            // to the repository. The Cast succeeds because the cached entries are Manufacturer
            // instances.
            var manufacturers = (await GetAll(onlyOptIn)).Cast<Manufacturer>().ToArray();

            if (searchCriteria.PageNumber.HasValue && searchCriteria.PageSize.HasValue)
            {
                // Page numbers start at 1. Page 2 with size 10 skips 10 records and returns
                // records 11 to 20. Paging applies only when both values are set; otherwise every
                // match is returned.
                return manufacturers.Where(filter.Compile())
                                    .Skip((searchCriteria.PageNumber.Value - 1) * searchCriteria.PageSize.Value)
                                    .Take(searchCriteria.PageSize.Value)
                                    .ToArray();
            }

            return manufacturers.Where(filter.Compile()).ToArray();
        }

        public async Task<IManufacturer> Update(string id, IManufacturer manufacturer)
        {
            //Check for duplicates
            if (await Repository.CheckForDuplicates(tenantId: null, entityId: id, predicate: n => n.Name.ToLower().Trim() == manufacturer.Name.ToLower().Trim(), callerMethodName: nameof(Update)))
            {
                // The duplicate test passes this id and uses the same name normalization as
                // CreateNew.
                throw new TESSALinkException($"Manufacturer {manufacturer.Name} already exists");
            }

            //Fetch existing Manufacturer from Database
            Manufacturer updatedManufacturer = await Repository.FindById(tenantId: null, entityId: id, callerMethodName: nameof(Update));

            //Update entity from View Model 
            updatedManufacturer = updatedManufacturer.Update(manufacturer);

            //Persist entity on Repository
            await Repository.Update(tenantId: null, entityId: id, entity: updatedManufacturer, callerMethodName: nameof(Update));

            //Clear cache
            ClearItemFromCache();

            // Returns the entity with the changes applied, as it was sent to Repository.Update.
            return updatedManufacturer;
        }
    }
}

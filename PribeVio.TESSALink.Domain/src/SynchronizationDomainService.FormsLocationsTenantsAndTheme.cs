/*
 * Builds and queues synchronization changes for forms, locations, tenant records and theme files,
 * and resolves dynamic entities to stored assets or eco circles. Each method chooses its
 * recipients from parent tenants (GetParentTenants), related tenants (GetTenants), customer links
 * or eco circle membership. It wraps the entities with DocumentVersion.CreateNew into a Change and
 * hands that change to AddChange. Forms are fetched in pages and passed to
 * InternalSynchronizeForms together with the caller's parent tenants.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        /// <summary>
        /// Reads the dynamic type member of the entity. For "asset" or "ecoCircle" it returns the
        /// stored entity for the tenant, or null when none exists under that tenant. An empty or
        /// other type returns the input unchanged.
        /// </summary>
        private async Task<object> SynchronizeExpandoObject(string tenantId, string entityId, object entity)
        {
            var documentType = ((dynamic)entity).type;
            if (!string.IsNullOrEmpty(documentType))
            {
                if (documentType == "asset")
                {
                    var assetRepository = UnitOfWork.GetRepository<Asset>();
                    // Checks existence first, so a missing asset gives null instead of reaching
                    // FindById.
                    if (!await assetRepository.Exists(tenantId, entityId))
                    {
                        return null;
                    }
                    entity = await assetRepository.FindById(tenantId, entityId, nameof(SynchronizeExpandoObject));
                }
                else
                {
                    if (documentType == "ecoCircle")
                    {
                        var ecoCircleRepository = UnitOfWork.GetRepository<EcoCircle>();
                        if (!await ecoCircleRepository.Exists(tenantId, entityId))
                        {
                            return null;
                        }
                        entity = await ecoCircleRepository.FindById(tenantId, entityId, nameof(SynchronizeExpandoObject));
                    }
                }
            }
            return entity;
        }

        private async Task SynchronizeForms(string tenantId, bool addFiles, params string[] entityIds)
        {
            // Only ids with the "form::" prefix are used, and all other ids are ignored.
            var formIds = entityIds.Where(x => x.StartsWith("form::")).ToArray();
            if (formIds != null && formIds.Any())
            {
                var formRepository = UnitOfWork.GetRepository<Form>();

                int current = 0;
                int pageSize = 200;
                int totalCount = formIds.Length;

                // Parent tenants are fetched once and reused for every page.
                var parentTenants = await GetParentTenants(tenantId);
                while (current < totalCount)
                {
                    // Fetches at most 200 ids per query. With 450 ids the pages start at 0, 200
                    // and 400 and hold 200, 200 and 50 ids.
                    var forms = await formRepository.FindByIds<Form>(tenantId, formIds.Skip(current).Take(pageSize).ToArray(), nameof(SynchronizeForms));
                    await InternalSynchronizeForms(tenantId, addFiles, parentTenants, forms);

                    current += pageSize;
                }
            }
        }

        /// <summary>
        /// Takes forms that are already loaded and follows the same path, without a lookup or
        /// paging.
        /// </summary>
        private async Task SynchronizeForms(string tenantId, bool addFiles, params Form[] forms)
        {
            var parentTenants = await GetParentTenants(tenantId);
            await InternalSynchronizeForms(tenantId, addFiles, parentTenants, forms);
        }

        /// <summary>
        /// Each location is queued separately to each recipient, so 2 locations and 3 recipients
        /// give 6 changes.
        /// </summary>
        private async Task SynchronizeLocation(string tenantId, params Location[] locations)
        {
            var tenantRepository = UnitOfWork.GetRepository<Tenant>();
            var ecoCircleRepository = UnitOfWork.GetRepository<EcoCircle>();

            var tenant = await tenantRepository.FindById(Tenant.Any, tenantId, nameof(SynchronizeLocation));
            var customerOf = await tenantRepository.FindByIds<Tenant>(Tenant.Any, tenant.CustomerOf, nameof(SynchronizeLocation));

            var parentTenants = await GetParentTenants(tenantId);
            // Finds circles in every tenant where the caller is an associated tenant.
            var ecoCircles = await ecoCircleRepository.Find(Tenant.Any, x => x.TenantAssociations != null && x.TenantAssociations.Any() && x.TenantAssociations.Any(y => y.TenantId == tenantId), null, null, nameof(SynchronizeLocation));
            // The caller's own id is among these association ids, so the caller also receives the
            // locations whenever it belongs to a circle.
            var ecoCircleTenantIds = ecoCircles.SelectMany(x => x.TenantAssociations).Select(x => x.TenantId).Distinct().ToArray();

            List<string> tenantIds = new List<string>(customerOf.Select(x => x.Id));
            tenantIds.AddRange(parentTenants.Select(x => x.Id));
            tenantIds.AddRange(ecoCircleTenantIds);
            // Recipients are the caller's CustomerOf tenants, its parent tenants and its eco
            // circle members, with duplicates removed.
            tenantIds = tenantIds.Distinct().ToList();

            foreach (var l in locations)
            {
                foreach (string id in tenantIds)
                {
                    await AddChange(id, Change.CreateNew(id, new List<DocumentVersion>() { DocumentVersion.CreateNew(l) }));
                }
            }

            System.Threading.Thread.Sleep(5000);
        }

        /// <summary>
        /// Sends locations to the caller's parent tenants as one change per parent. With no ids
        /// given, every location owned by the caller is sent, and with no parents nothing happens.
        /// </summary>
        private async Task SynchronizeLocations(string tenantId, params string[] entityIds)
        {
            var tenants = await GetParentTenants(tenantId);
            if (tenants != null && tenants.Any())
            {
                var locationRepository = UnitOfWork.GetRepository<Location>();

                Location[] locations;
                if (entityIds != null && entityIds.Any())
                {
                    locations = await locationRepository.FindByIds<Location>(tenantId, entityIds, nameof(SynchronizeLocations));
                }
                else
                {
                    locations = await locationRepository.Find(x => x.TenantId == tenantId, null, null, nameof(SynchronizeLocations));
                }

                if (locations != null && locations.Any())
                {
                    foreach (var tenant in tenants)
                    {
                        await AddChange(tenant.Id, Change.CreateNew(tenant.Id, locations.Select(x => DocumentVersion.CreateNew(x)).ToList()));
                    }
                }
            }
        }

        /// <summary>
        /// Sends every location owned by fromTenantId to the parent tenants of toTenantId.
        /// </summary>
        private async Task SynchronizeLocations(string fromTenantId, string toTenantId)
        {
            var tenants = await GetParentTenants(toTenantId);
            if (tenants != null && tenants.Any())
            {
                var locationRepository = UnitOfWork.GetRepository<Location>();
                var locations = await locationRepository.Find(x => x.TenantId == fromTenantId, null, null, nameof(SynchronizeLocations));

                if (locations != null && locations.Any())
                {
                    foreach (var tenant in tenants)
                    {
                        await AddChange(tenant.Id, Change.CreateNew(tenant.Id, locations.Select(x => DocumentVersion.CreateNew(x)).ToList()));
                    }
                }
            }
        }

        /// <summary>
        /// Sends the tenant record to every tenant from GetTenants except the caller. Each
        /// recipient's parent tenants also receive the caller's locations. Nothing is sent when
        /// tenantToDistribute is null, but GetTenants is called first.
        /// </summary>
        private async Task SynchronizeTenants(string tenantId, Tenant tenantToDistribute)
        {
            var tenants = await GetTenants(tenantToDistribute);
            if (tenants != null && tenants.Any() && tenantToDistribute != null)
            {
                foreach (var tenant in tenants.Where(n => n.Id != tenantId))
                {
                    await AddChange(tenant.Id, Change.CreateNew(tenant.Id, new List<DocumentVersion>() { DocumentVersion.CreateNew(tenantToDistribute) }));
                    await SynchronizeLocations(tenantId, tenant.Id);
                }
            }
        }

        /// <summary>
        /// Builds one change for the caller that holds every tenant from GetTenants and those
        /// tenants' locations.
        /// </summary>
        private async Task SynchronizeTenantsAndLocations(string tenantId)
        {
            var tenants = await GetTenants(tenantId);
            if (tenants != null && tenants.Any())
            {
                List<DocumentVersion> documents = new List<DocumentVersion>();
                var tenantDocuments = tenants.Select(x => DocumentVersion.CreateNew(x));
                documents.AddRange(tenantDocuments);

                string[] tenantIds = tenants.Select(x => x.Id).ToArray();
                var locationRepository = UnitOfWork.GetRepository<Location>();
                // Deleted locations are left out, and only locations owned by one of the listed
                // tenants are included.
                var locations = await locationRepository.Find(x => x.IsDeleted == false && tenantIds.Contains(x.TenantId), null, null, nameof(SynchronizeTenantsAndLocations));

                if (locations != null && locations.Any())
                {
                    documents.AddRange(locations.Select(x => DocumentVersion.CreateNew(x)));
                }

                if (documents != null && documents.Any())
                {
                    await AddChange(tenantId, Change.CreateNew(tenantId, documents));
                }
            }
        }

        /// <summary>
        /// Queues the theme's file internal names for the tenant. An empty tenant id, a null theme
        /// or a theme with no files does nothing.
        /// </summary>
        private async Task SynchronizeTheme(string tenantId, Theme theme)
        {
            if (!String.IsNullOrEmpty(tenantId) && theme != null)
            {
                var files = GetThemeFilesInternalName(new Theme[] { theme });
                if (files != null && files.Any())
                {
                    Change change = Change.CreateNew(tenantId, files.ToList());
                    await AddChange(tenantId, change);
                }
            }
        }
    }
}

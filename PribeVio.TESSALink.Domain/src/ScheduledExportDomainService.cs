/*
 * Maintains scheduled exports per tenant, keeps names unique within a tenant ignoring case and
 * surrounding spaces, and lists exports ordered by that normalised name. GetById also turns the
 * stored Filters object into ExportInputParameters and attaches the tenant, manufacturer,
 * locations, form template and form type its ids point to, fetched through the proxies obtained in
 * the constructor. Search, GetAll, CreateNew and Update return records without that enrichment.
 * The export email template comes from the assembly resources.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Properties;
using PribeVio.TESSALink.Model.Exports;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Reports.ReorderEmailReport;
using PribeVio.TESSALink.Model.ScheduledExports;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// The scheduled export domain service.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.DomainService{PribeVio.TESSALink.Model.ScheduledExports.ScheduledExport}" />
    /// <seealso cref="PribeVio.TESSALink.Domain.IScheduledExportDomainService" />
    public class ScheduledExportDomainService : DomainService<ScheduledExport>, IScheduledExportDomainService
    {
        /// <summary>
        /// These proxies are used only by ResolveDependencies, to load the entities a filter refers
        /// to.
        /// </summary>
        private IFormTemplateDomainService _formTemplateDomainService;
        private IFormTypeDomainService _formTypeDomainService;
        private ILocationDomainService _locationDomainService;
        private IManufacturerDomainService _manufacturerDomainService;
        private ITenantDomainService _tenantDomainService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduledExportDomainService"/> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="domainServiceProxy">The domain service proxy.</param>
        /// <param name="applicationMode">The application mode.</param>
        public ScheduledExportDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>();
            // The form type, manufacturer and tenant proxies are requested for the current
            // application mode; the form template and location proxies use the default overload.
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>();
            _manufacturerDomainService = domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(applicationMode.Mode);
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
        }

        /// <summary>
        /// Creates the new scheduled export.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="scheduledExport">The scheduled export.</param>
        /// <returns></returns>
        /// <exception cref="PribeVio.TESSALink.TESSALinkException">Scheduled Export {scheduledExport.Name} already exists.</exception>
        public async Task<IScheduledExport> CreateNew(string tenantId, IScheduledExport scheduledExport)
        {
            // The entity is built before the name check and is discarded if a duplicate is found.
            var newScheduledExport = ScheduledExport.CreateNew(tenantId, scheduledExport);

            // Every export of the tenant is loaded and compared in memory on the lower-cased,
            // trimmed name, so 'Daily ' clashes with 'daily'.
            if ((await Repository.GetAll(tenantId, x => x.Name.ToLower().Trim())).Any(x => x.Name.ToLower().Trim() == scheduledExport.Name.ToLower().Trim()))
            {
                throw new TESSALinkException($"Scheduled Export {scheduledExport.Name} already exists.");
            }

            // Unlike the other repository calls here, Add is given only the entity, with no tenant
            // id.
            await Repository.Add(newScheduledExport);
            return newScheduledExport;
        }

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        public async Task<IScheduledExport[]> GetAll(string tenantId)
        {
            // Results are ordered by lower-cased, trimmed name, the same key the uniqueness rule
            // uses.
            return await Repository.GetAll(tenantId, x => x.Name.ToLower().Trim());
        }

        /// <summary>
        /// Gets the by identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public async Task<IScheduledExport> GetById(string tenantId, string id)
        {
            var scheduledExport = await Repository.FindById(tenantId, id);
            // The record is returned with its filters resolved into the entities they reference.
            return await ResolveDependencies(scheduledExport);
        }

        /// <summary>
        /// Gets the email template.
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetEmailTemplate()
        {
            // Returns the ExportEmail resource string; the method awaits nothing, so it completes
            // synchronously.
            return Resources.ExportEmail;
        }

        /// <summary>
        /// Removes the by identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public async Task RemoveById(string tenantId, string id)
        {
            // Removal goes straight through the repository, with no existence check here.
            await Repository.Remove(tenantId, id);
        }

        /// <summary>
        /// Searches the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        public async Task<IScheduledExport[]> Search(string tenantId, ISearchCriteria<ScheduledExport> searchCriteria)
        {
            Expression<Func<ScheduledExport, bool>> predicate = new SearchCriteriaExpressionBuilder<ScheduledExport>().AddSearchCriteria(searchCriteria).Build();

            // The repository applies the criteria, the tenant, the name order and the paging;
            // filters are not resolved for search results.
            var scheduledExports = await Repository.Find(tenantId, predicate, x => x.Name.ToLower().Trim(), searchCriteria.PageSize, searchCriteria.PageNumber);

            return scheduledExports;
        }

        /// <summary>
        /// Updates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="scheduledExport">The scheduled export.</param>
        /// <returns></returns>
        /// <exception cref="PribeVio.TESSALink.TESSALinkException">Scheduled Export {scheduledExport.Name} already exists.</exception>
        public async Task<IScheduledExport> Update(string tenantId, string id, IScheduledExport scheduledExport)
        {
            // CheckForDuplicates receives the export's own id, together with the normalised name
            // rule used in CreateNew.
            if (await Repository.CheckForDuplicates(tenantId, id, x => x.Name.ToLower().Trim() == scheduledExport.Name.ToLower().Trim()))
            {
                throw new TESSALinkException($"Scheduled Export {scheduledExport.Name} already exists.");
            }

            var existingScheduledExport = await Repository.FindById(tenantId, id);

            // The stored export is merged with the incoming values, and the merged entity is saved
            // and returned without resolving its filters.
            existingScheduledExport = existingScheduledExport.Update(scheduledExport);

            await Repository.Update(tenantId, id, existingScheduledExport);

            return existingScheduledExport;
        }

        /// <summary>
        /// An export without Filters is returned unchanged. Otherwise the filters, stored as a
        /// JObject, are deserialised to ExportInputParameters, each non-empty id gets its loaded
        /// entity attached, and the result is written back with SetFilters.
        /// </summary>
        private async Task<IScheduledExport> ResolveDependencies(IScheduledExport scheduledExport)
        {
            if (scheduledExport.Filters == null) return scheduledExport;

            // The cast throws InvalidCastException when Filters holds anything other than a
            // JObject.
            var filter = ((JObject)scheduledExport.Filters).ToObject<ExportInputParameters>();

            if (!string.IsNullOrEmpty(filter.OwnerId))
            {
                // Tenant and manufacturer are looked up by id alone, while locations, form
                // templates and form types are read with Tenant.Any.
                var tenant = await _tenantDomainService.GetById(filter.OwnerId);
                filter.SetOwner(tenant);
            }
            if (!string.IsNullOrEmpty(filter.ManufacturerId))
            {
                var manufacturer = await _manufacturerDomainService.GetById(filter.ManufacturerId);
                filter.SetManufacturer(manufacturer);
            }
            // Null or empty ids are skipped, which leaves that reference unset on the filter.
            if (!string.IsNullOrEmpty(filter.LocationId))
            {
                var location = await _locationDomainService.GetById(Tenant.Any, filter.LocationId);
                filter.SetLocation(location);
            }
            if (!string.IsNullOrEmpty(filter.FormTemplateId))
            {
                var formTemplate = await _formTemplateDomainService.GetById(Tenant.Any, filter.FormTemplateId);
                filter.SetFormTemplate(formTemplate);
            }
            if (!string.IsNullOrEmpty(filter.FormTypeId))
            {
                var formType = await _formTypeDomainService.GetById(Tenant.Any, filter.FormTypeId);
                filter.SetFormType(formType);
            }
            if (!string.IsNullOrEmpty(filter.ParentLocationId))
            {
                // The parent location comes from the same location service as LocationId and is
                // attached separately.
                var parentLocation = await _locationDomainService.GetById(Tenant.Any, filter.ParentLocationId);
                filter.SetParentLocation(parentLocation);
            }

            ((ScheduledExport)scheduledExport).SetFilters(filter);
            // SetFilters, called just before this return, replaced the JObject with the resolved
            // parameters, so the caller gets the same instance with the entities attached.
            return scheduledExport;
        }
    }
}

/*
 * Keeps one preferences record per tenant in the repository supplied by DomainService. Creation
 * refuses a second record for the same tenant, and reading falls back to built-in defaults when
 * none is stored. Updating loads the stored record, merges the incoming values into it and writes
 * the merged result back under the same tenant and id.
 */
namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Measurements;
    using PribeVio.TESSALink.Model.TenantPreferences;
    using PribeVio.TESSALink.Model.Tenants;
    using PribeVio.TESSALink.Model.UserPreferences;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class TenantPreferencesDomainService : DomainService<TenantPreferences>, ITenantPreferencesDomainService
    {
        public TenantPreferencesDomainService(IApplicationContext applicationContext) : base(applicationContext)
        {
        }

        public async Task<ITenantPreferences> CreateNew(string tenantId, ITenantPreferences preferences)
        {
            TenantPreferences newPreferences = TenantPreferences.CreateNew(tenantId, preferences);

            // The lookup spans all tenants through Tenant.Any and matches on TenantId, so calling
            // CreateNew again for the same tenant throws before anything is added.
            if (await this.Repository.Exists(Tenant.Any, tpp => tpp.TenantId == tenantId))
            {
                throw new TESSALinkException($"Tenant {tenantId} Preferences already exists.");
            }

            await this.Repository.Add(tenantId, newPreferences, nameof(CreateNew));

            return newPreferences;
        }

        public async Task<ITenantPreferences> GetByTenant(string tenantId)
        {
            TenantPreferences prefs = (await this.Repository.Find(x => x.TenantId == tenantId, null, null,
                nameof(GetByTenant))).FirstOrDefault();

            // With no stored record, a default preferences object is built in memory and returned
            // but never written to the repository, so later reads build it again.
            if (prefs == null)
            {
                // Creates one MeasurementPreference for each default measurement, copying only its
                // group and unit.
                MeasurementPreference[] measurementPreferences = Measurement.GetDefaults().Select(n => new MeasurementPreference()
                {
                    Group = n.Group,
                    Unit = n.Unit
                }).ToArray();

                // The fallback uses the AddMonthsToMorning due-date rule, the "en-US" culture,
                // 1000, two true flags and the default CertificateType, with both remaining
                // arguments null.
                prefs = TenantPreferences.CreateNew(tenantId, measurementPreferences, null, DueDateCalculationType.AddMonthsToMorning, "en-US", 1000, true, true, default(CertificateType), null);
            }

            return prefs;
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await this.Repository.Remove(tenantId, id, nameof(RemoveById));
        }

        public async Task<ITenantPreferences> Update(string tenantId, string id, ITenantPreferences preferences)
        {
            TenantPreferences existingPreferences = await this.Repository.FindById(tenantId, id, nameof(Update));
            // Update returns a new value that replaces the loaded one, so the merged object is
            // what gets stored and returned.
            existingPreferences = existingPreferences.Update(preferences);
            await this.Repository.Update(tenantId, id, existingPreferences, nameof(Update));

            return existingPreferences;
        }
    }
}

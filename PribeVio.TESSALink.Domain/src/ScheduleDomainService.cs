/*
 * Bulk-edits and queries the maintenance schedules stored inside asset records, using injected
 * domain services rather than keeping schedules itself. Mass actions load the distinct assets
 * named by the keys, change the matching schedules in place, write each asset back through the
 * asset service, then send a timing event. Queries turn each matching asset's schedules into
 * Schedule objects, filter them in memory, and finish with ResolveDependencies, which adds tenant
 * names and form types. The blackout methods check tenant access twice: once for the caller's
 * tenant and again for each loaded asset's tenant.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Schedules;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class ScheduleDomainService : IScheduleDomainService
    {
        /// <summary>
        /// Proxies obtained once in the constructor and shared by every method; the asset service
        /// is the only one written to.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly IInstrumentation _instrumentation;
        private readonly ITenantDomainService _tenantDomainService;

        /// <summary>
        /// Only instrumentation is null-checked. The form type and tenant proxies are requested
        /// with the application mode, and the asset and form template proxies with false.
        /// </summary>
        public ScheduleDomainService(IInstrumentation instrumentation, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
        {
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(false);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(false);
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            _instrumentation = instrumentation ?? throw new TESSALinkException(nameof(instrumentation));
        }

        /// <summary>
        /// Empties the blackout periods of every schedule named in keys. A key whose asset is not
        /// returned, or whose asset's tenant fails the access check, is skipped without error, and
        /// the method still returns true. Every accessible loaded asset is written back, even if
        /// none of its schedules matched.
        /// </summary>
        public async Task<bool> ClearBlackoutPeriods(string tenantId, ScheduleKey[] keys)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            var processStart = DateTime.UtcNow;

            // Assets are fetched by id across tenants, so one call can cover keys from several
            // tenants. Duplicate asset ids are collapsed, so each asset is loaded and saved once;
            // for example, keys (A,1), (A,2), (B,1) load only A and B.
            var assets = await _assetDomainService.GetByIds(Tenant.Any, keys.Select(n => n.AssetId).Distinct().ToArray(), false, false);

            for (int i = 0; i < assets.Length; i++)
            {
                var asset = (Asset)assets[i];
                // A null entry stands for an asset that could not be loaded. The per-asset check
                // stops keys from reaching assets of tenants outside the caller's hierarchy.
                if (asset != null && await _tenantDomainService.IsTenantOnMyBranchHierarchy(asset.TenantId))
                {
                    var schedules = asset.Schedules;
                    for (int ii = 0; ii < schedules.Length; ii++)
                    {
                        // A schedule matches only when its asset id and schedule id appear
                        // together in the same key.
                        if (keys.Any(n => n.AssetId == asset.Id && n.ScheduleId == schedules[ii].Id))
                        {
                            schedules[ii].BlackoutPeriods = Array.Empty<BlackoutPeriod>();
                        }
                    }
                    // The changed array is handed back through SetSchedules before saving, so the
                    // asset passed to Update carries the change.
                    asset.SetSchedules(schedules);
                    await _assetDomainService.Update(asset.TenantId, asset.Id, asset, false);
                }
            }
            // keys.Length is reported as the asset count, so it counts keys, including duplicates
            // and skipped ones, not assets written.
            InstrumentClearBlackoutPeriods("Schedule - Mass Action - Remove all Blackout Periods", tenantId, keys.Length, processStart);
            return true;
        }

        /// <summary>
        /// Appends the same blackoutPeriods to every matching schedule, after its existing periods.
        /// Nothing is de-duplicated: a schedule with [p1] given [p2,p3] ends with [p1,p2,p3], and a
        /// second identical call adds p2 and p3 again.
        /// </summary>
        public async Task<bool> CreateBlackoutPeriods(string tenantId, ScheduleKey[] keys, BlackoutPeriod[] blackoutPeriods)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            var processStart = DateTime.UtcNow;

            var assets = await _assetDomainService.GetByIds(Tenant.Any, keys.Select(n => n.AssetId).Distinct().ToArray(), false, false);

            for (int i = 0; i < assets.Length; i++)
            {
                var asset = (Asset)assets[i];
                if (asset != null && await _tenantDomainService.IsTenantOnMyBranchHierarchy(asset.TenantId))
                {
                    var schedules = asset.Schedules;
                    for (int ii = 0; ii < schedules.Length; ii++)
                    {
                        if (keys.Any(n => n.AssetId == asset.Id && n.ScheduleId == schedules[ii].Id))
                        {
                            var newBlackoutPeriods = new List<BlackoutPeriod>();

                            // A schedule whose blackout periods are null starts from an empty
                            // list, so AddRange is never given null.
                            if (schedules[ii].BlackoutPeriods != null)
                                newBlackoutPeriods.AddRange(schedules[ii].BlackoutPeriods);

                            newBlackoutPeriods.AddRange(blackoutPeriods);
                            schedules[ii].BlackoutPeriods = newBlackoutPeriods.ToArray();
                        }
                    }
                    asset.SetSchedules(schedules);
                    await _assetDomainService.Update(asset.TenantId, asset.Id, asset, false);
                }
            }
            InstrumentCreateBlackoutPeriods("Schedule - Mass Action - Add Blackout Periods", tenantId, keys.Length, blackoutPeriods.Length, processStart);
            return true;
        }

        /// <summary>
        /// Builds one Schedule per asset schedule from the asset search, then resolves tenant names
        /// and form types before returning.
        /// </summary>
        public async Task<ISchedule[]> GetAll(string tenantId)
        {
            var schedules = new List<Schedule>();
            (await _assetDomainService.Search(tenantId, n => (n.TenantId == tenantId || n.OwnerId == n.OwnerId) && n.Schedules != default && n.Schedules != new AssetSchedule[] { }, true, true))
                .ToList().ForEach(n => schedules.AddRange(Schedule.CreateNew(n, n.Schedules)));

            return await ResolveDependencies(schedules.ToArray());
        }

        /// <summary>
        /// Splits the caller's criteria in two. Items not starting with "schedule." go to the asset
        /// search with the original page number and size. Items starting with "schedule.", plus
        /// "nextDueDate", are then applied to the flattened schedules. Because "nextDueDate" does
        /// not start with "schedule.", it is sent to the asset search and also applied again here.
        /// </summary>
        public async Task<ISchedule[]> Search(string tenantId, ISearchCriteria<Asset> searchCriteria, bool recursive = false)
        {
            // Added to the caller's own criteria object before the split, so it is among the items
            // passed to the asset search.
            searchCriteria.AddItem("schedules", SearchCriteriaOperation.NotEqual);
            List<Schedule> schedules = new List<Schedule>();

            //asset filters
            var modifiedSearchCriteria = new SearchCriteria<Asset> { PageNumber = searchCriteria.PageNumber, PageSize = searchCriteria.PageSize };
            foreach (SearchCriteriaItem<Asset> searchCriteriaItem in searchCriteria.Items.Where(n => !n.PropertyName.StartsWith("schedule.")))
                modifiedSearchCriteria.AddItem(searchCriteriaItem);

            (await _assetDomainService.Search(tenantId, modifiedSearchCriteria, true, true, recursive)).ToList().ForEach(n =>
                schedules.AddRange(Schedule.CreateNew(n, n.Schedules))
            );

            //schedule filters
            schedules = ApplyScheduleFilters(schedules.ToArray(), searchCriteria.Items.Where(n => n.PropertyName.StartsWith("schedule.") || n.PropertyName.Equals("nextDueDate")).ToList()).ToList();

            IEnumerable<Schedule> query = schedules;

            // Page size limits the schedules left after filtering, since one asset can yield
            // several schedules. Without a page size, all filtered schedules are returned.
            if (searchCriteria.PageSize.HasValue)
                query = query.Take(searchCriteria.PageSize.Value).ToArray();

            return await ResolveDependencies(query.ToArray());
        }

        /// <summary>
        /// Applies the fields set in newSchedule to every schedule named in keys, loading assets
        /// within tenantId only. A missing StartDate or empty TemplateId keeps the old value.
        /// Frequency and Warning are copied only when the object is present and both its Type and
        /// Unit have values.
        /// </summary>
        public async Task Update(string tenantId, ScheduleKey[] keys, MassActionSchedule newSchedule)
        {
            var processStart = DateTime.UtcNow;

            var assets = await _assetDomainService.GetByIds(tenantId, keys.Select(n => n.AssetId).Distinct().ToArray(), true, false);

            for (int i = 0; i < assets.Length; i++)
            {
                var asset = (Asset)assets[i];
                // Ids that did not resolve to an asset are skipped.
                if (asset == null) continue;
                bool hasUpdates = false;

                foreach (AssetSchedule assetSchedule in asset.Schedules)
                {
                    if (keys.Any(n => n.AssetId == asset.Id && n.ScheduleId == assetSchedule.Id))
                    {
                        // Every matched schedule gets tenantId as its TenantId, even when
                        // newSchedule sets no other field.
                        assetSchedule.TenantId = tenantId;

                        if (newSchedule.StartDate.HasValue) { assetSchedule.StartDate = newSchedule.StartDate.Value; hasUpdates = true; }
                        if (!string.IsNullOrEmpty(newSchedule.TemplateId)) { assetSchedule.TemplateId = newSchedule.TemplateId; hasUpdates = true; }

                        if (newSchedule.Frequency != null)
                            if (newSchedule.Frequency.Type.HasValue)
                                if (newSchedule.Frequency.Unit.HasValue)
                                { assetSchedule.Frequency = newSchedule.Frequency; hasUpdates = true; }

                        if (newSchedule.Warning != null)
                            if (newSchedule.Warning.Type.HasValue)
                                if (newSchedule.Warning.Unit.HasValue)
                                { assetSchedule.Warning = newSchedule.Warning; hasUpdates = true; }
                    }
                    if (hasUpdates)
                        await _assetDomainService.Update(asset.TenantId, asset.Id, asset, false);
                }
            }
            InstrumentUpdate("Schedule - Mass Action - Update schedules", tenantId, keys.Length, processStart);
        }

        /// <summary>
        /// Narrows the schedules by each item in turn, so several items combine as AND. Property
        /// names other than the three handled are ignored and filter nothing.
        /// </summary>
        private Schedule[] ApplyScheduleFilters(Schedule[] schedules, List<SearchCriteriaItem<Asset>> searchItens)
        {
            foreach (SearchCriteriaItem<Asset> searchItem in searchItens)
            {
                switch (searchItem.PropertyName)
                {
                    case "schedule.templateId":
                        // The stored template id is lowercased and compared with the criterion
                        // value's string exactly as given, so a match needs that value in
                        // lowercase. Form type ids below follow the same rule.
                        schedules = schedules.Where(n => n.AssetSchedule.TemplateId != null && n.AssetSchedule.TemplateId.ToLower() == searchItem.Value1.ToString()).ToArray();
                        break;
                    case "schedule.formType":
                        schedules = schedules.Where(n => n.FormType != null && n.FormType.Id.ToLower() == searchItem.Value1.ToString()).ToArray();
                        break;
                    case "nextDueDate":
                        // Value1 and Value2 bound the due date inclusively at day precision, and a
                        // missing bound is left open. Because only .Date is compared, a schedule
                        // due late on the Value2 day is still kept. DateTime.Parse throws on text
                        // it cannot read as a date.
                        var Value1 = searchItem.Value1 is null ? DateTime.MinValue : DateTime.Parse(searchItem.Value1.ToString());
                        var Value2 = searchItem.Value2 is not null ? DateTime.Parse(searchItem.Value2.ToString()) : DateTime.MaxValue;
                        schedules = schedules.Where(n => n.AssetSchedule.DueDate.Date >= Value1.Date && n.AssetSchedule.DueDate.Date <= Value2.Date).ToArray();
                        break;
                }
            }

            return schedules;
        }

        /// <summary>
        /// Reports the key count and the elapsed seconds, rounded to two decimals, under metric
        /// names prefixed with the event name, with the tenant id as the only property. For
        /// example, 3.456 seconds is reported as 3.46.
        /// </summary>
        private void InstrumentClearBlackoutPeriods(string eventName, string tenantId, int assetCount, DateTime processStart)
        {
            var properties = new Dictionary<string, string>
            {
                { "Tenant Id", tenantId },
            };
            var values = new Dictionary<string, double>
            {
                { $"{eventName} - Asset Count", assetCount },
                { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) },
            };
            _instrumentation.TrackEvent(eventName, properties, values);
        }

        /// <summary>
        /// Same event shape as the clear event, plus the number of blackout periods added to each
        /// matched schedule.
        /// </summary>
        private void InstrumentCreateBlackoutPeriods(string eventName, string tenantId, int assetCount, int blackoutPeriodsCount, DateTime processStart)
        {
            var properties = new Dictionary<string, string>
            {
                { "Tenant Id", tenantId },
            };
            var values = new Dictionary<string, double>
            {
                { $"{eventName} - Blackout Period Count", blackoutPeriodsCount },
                { $"{eventName} - Asset Count", assetCount },
                { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) },
            };
            _instrumentation.TrackEvent(eventName, properties, values);
        }

        private void InstrumentUpdate(string eventName, string tenantId, int assetCount, DateTime processStart)
        {
            var properties = new Dictionary<string, string>
            {
                { "Tenant Id", tenantId },
            };
            // Schedule Count is the constant 1, not a value derived from the keys.
            var values = new Dictionary<string, double>
            {
                { $"{eventName} - Asset Count", assetCount },
                { $"{eventName} - Schedule Count", 1 },
                { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) },
            };
            _instrumentation.TrackEvent(eventName, properties, values);
        }

        /// <summary>
        /// Looks up templates, form types and tenants in three batched calls using distinct
        /// non-empty ids, then joins them onto the schedules in memory. Form types are reached
        /// through the template rather than the schedule: schedule TemplateId, then template
        /// FormTypeId, then form type.
        /// </summary>
        private async Task<Schedule[]> ResolveDependencies(Schedule[] schedules)
        {
            var formTemplates = await _formTemplateDomainService.GetByIds(Tenant.Any, schedules.Where(n => !string.IsNullOrEmpty(n.AssetSchedule.TemplateId)).Select(n => n.AssetSchedule.TemplateId).Distinct().ToArray());
            var formTypes = await _formTypeDomainService.GetByIds(Tenant.Any, formTemplates.Where(n => !string.IsNullOrEmpty(n.FormTypeId)).Select(n => n.FormTypeId).Distinct().ToArray());
            var tenants = await _tenantDomainService.GetByIds(schedules.Where(n => !string.IsNullOrEmpty(n.TenantId)).Select(n => n.TenantId).Distinct().ToArray());

            //resolve tenants
            schedules = schedules.Join(tenants, schedule => schedule.TenantId, tenant => tenant.Id, (schedule, tenant) => (Schedule)schedule.SetTenantName(tenant.CorporateContact.Name)).ToArray();

            //resolve form types
            schedules = schedules.GroupJoin(formTemplates, schedule => schedule.AssetSchedule.TemplateId, formTemplate => formTemplate.Id, (schedule, formTemplate) =>
                {
                    // GroupJoin keeps every schedule. A form type is set only when a template
                    // matched and its FormTypeId found a returned form type; otherwise the
                    // schedule is returned unchanged.
                    if (formTemplate.SingleOrDefault() is not null && formTypes.SingleOrDefault(n => n.Id == formTemplate.Single().FormTypeId) is not null)
                        return schedule.SetFormType(IdNameValueObject.CreateNew(formTypes.Single(n => n.Id == formTemplate.Single().FormTypeId).Id, formTypes.Single(n => n.Id == formTemplate.Single().FormTypeId).Name));

                    return schedule;
                }
            ).ToArray();

            return schedules;
        }
    }
}

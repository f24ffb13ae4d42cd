/*
 * Attaches template and manufacturer data to full assets, computes schedule due dates, and adds or
 * removes an asset id on an eco circle. ResolveTemplateDependencies loads manufacturers and tags
 * and resolves scheduler status. When asked, it then runs the attachment, attribute and form
 * template resolvers in turn, and the last of these names each schedule's form or workflow
 * template. SetDueDate works on one schedule and reports whether its due date changed, so a caller
 * can tell which schedules need saving. UpdateEcoCircle loads the circle, edits its asset ids and
 * writes it back.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FormTemplate = PribeVio.TESSALink.Model.FormTemplates.FormTemplate;
using WorkflowTemplate = PribeVio.TESSALink.Model.WorkflowTemplates.WorkflowTemplate;
using TenantPreferences = PribeVio.TESSALink.Model.TenantPreferences;
using Intervals = PribeVio.Ignite.Intervals;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        private async Task<IAsset[]> ResolveFormsDependencies(string tenantId, params IAsset[] assets)
        {
            var templateIds = new List<string>();

            // Collects every non-null schedule TemplateId across all assets; the same id may
            // appear more than once.
            foreach (var schedules in assets.Where(x => x.Schedules != null && x.Schedules.Length > 0)
                .Select(n => n.Schedules))
            {
                templateIds.AddRange(schedules.Where(n => n.TemplateId != null).Select(n => n.TemplateId));
            }

            // The id prefix decides the lookup: ids starting with formTemplate go to the form
            // template service, and ids starting with workflowTemplate go to the workflow one. Any
            // other id is never looked up.
            var formTemplates = await _formTemplateDomainService.GetByIds(Tenant.Any, templateIds.Where(n => n.StartsWith("formTemplate")).ToArray());
            var workflowTemplates = await _workflowTemplateDomainService.GetByIds(Tenant.Any, templateIds.Where(n => n.StartsWith("workflowTemplate")).ToArray());

            foreach (var asset in assets.Where(x => x.Schedules != null && x.Schedules.Length > 0))
            {
                foreach (var assetSchedule in asset.Schedules)
                {
                    // Form templates are tried first, and a schedule that matches neither kind
                    // keeps its current Template.
                    var formTemplate = formTemplates.FirstOrDefault(n => ((FormTemplate)n).Id == assetSchedule.TemplateId);
                    if (formTemplate != null)
                    {
                        assetSchedule.Template = IdNameValueObject.CreateNew(((FormTemplate)formTemplate).Id, formTemplate.Name);
                        continue;
                    }

                    var workflowTemplate = workflowTemplates.FirstOrDefault(n => ((WorkflowTemplate)n).Id == assetSchedule.TemplateId);
                    if (workflowTemplate != null)
                    {
                        assetSchedule.Template = IdNameValueObject.CreateNew(((WorkflowTemplate)workflowTemplate).Id, workflowTemplate.Name);
                    }
                }
            }

            return assets;
        }

        private async Task<IAsset[]> ResolveTemplateDependencies(
            string tenantId,
            bool resolveChildDependencies = false,
            params IAsset[] assets)
        {
            // Ids are not deduplicated here, unlike in the projection path.
            var manufacturers =
                await _manufacturerDomainService.GetByIds(assets
                    .Where(n => !string.IsNullOrEmpty(n.ManufacturerId)).Select(n => n.ManufacturerId).ToArray());

            var tags =
                await _tagsDomainService.GetByIds(assets.Where(n => n.TagIds != null && n.TagIds.Length > 0)
                    .SelectMany(a => a.TagIds)
                    .Select(n => n.TagId).ToArray());

            // Tags are attached one asset at a time. ToArray forces the lazy Join, so AddTag
            // actually runs.
            foreach (var asset in assets.Where(n => n.TagIds != null && n.TagIds.Length > 0))
                asset.TagIds.Join(tags, assetTag => assetTag.TagId, tag => ((DomainEntity)tag).Id,
                        (assetTag, tag) => ((Asset)asset).AddTag(assetTag.TenantId, tag))
                    .ToArray();

            // GroupJoin keeps every asset and sets a null manufacturer when none matches.
            assets = assets.GroupJoin(manufacturers, asset => asset.ManufacturerId, manufacturer => ((DomainEntity)manufacturer).Id,
                (asset, manufacturer) => ((Asset)asset).SetManufacturer(manufacturer.SingleOrDefault())).ToArray();

            assets = await ResolveSchedulerStatus(assets);

            // The child resolvers run in order: attachments, attributes, then form and workflow
            // templates, each working on the array returned by the step before.
            if (resolveChildDependencies)
            {
                assets = await ResolveAttachmentsDependencies(tenantId, assets);
                assets = await ResolveAttributesDependencies(assets);
                assets = await ResolveFormsDependencies(tenantId, assets);
            }

            return assets;
        }

        /// <summary>
        /// Computes the next due date from StartDate, or from LastCompletedDate under
        /// complete-to-complete calculation. The result is always stored on the schedule, and the
        /// method returns true only when it differs from the value stored before. Without a
        /// frequency with both unit and type, the due date is simply StartDate.
        /// </summary>
        private bool SetDueDate(AssetSchedule schedule, TenantPreferences.ITenantPreferences preferences)
        {
            var result = false;
            var dueDateCalculationType = preferences.DueDateCalculationType;
            var dueDate = schedule.StartDate;

            if (schedule.Frequency != null)
            {
                if (schedule.Frequency.Unit != null && schedule.Frequency.Type != null)
                {
                    if (dueDateCalculationType == TenantPreferences.DueDateCalculationType.CompleteToComplete && schedule.LastCompletedDate.HasValue)
                    {
                        dueDate = schedule.LastCompletedDate.Value;
                    }

                    var prevDate = dueDate;
                    var continueLoop = true;
                    // Dates are compared as calendar days against the current UTC date, so time of
                    // day is ignored.
                    var today = DateTime.UtcNow.Date;

                    // A date in the past is stepped forward by the interval. Example: with a 3-day
                    // interval, a start ten days ago and a LastCompletedDate present, the steps
                    // are 7, 4 and 1 days ago, then two days from today, where stepping stops.
                    if (dueDate.Date < today)
                    {
                        while (dueDate.Date <= today && continueLoop)
                        {
                            // Month and year steps use DateTime.AddMonths and AddYears, which
                            // clamp to the last day of a shorter month. A start on the 31st
                            // therefore moves to that last day and keeps the new day number on
                            // later steps.
                            switch (schedule.Frequency.Type)
                            {
                                case Intervals.IntervalType.Day:
                                    dueDate = dueDate.AddDays(schedule.Frequency.Unit.Value);
                                    break;
                                case Intervals.IntervalType.Month:
                                    dueDate = dueDate.AddMonths(schedule.Frequency.Unit.Value);
                                    break;
                                case Intervals.IntervalType.Week:
                                    dueDate = dueDate.AddDays(schedule.Frequency.Unit.Value * 7);
                                    break;
                                case Intervals.IntervalType.Year:
                                    dueDate = dueDate.AddYears(schedule.Frequency.Unit.Value);
                                    break;
                            }

                            // An interval that does not move the date ends the loop.
                            if (dueDate == prevDate)
                                break;

                            // Complete-to-complete takes exactly one step, even if the result is
                            // still in the past. Example: last completed five days ago with a
                            // 3-day interval gives a due date two days ago.
                            if (dueDateCalculationType == TenantPreferences.DueDateCalculationType.CompleteToComplete)
                            {
                                continueLoop = false;
                            }
                            else
                            {
                                // Together with the fallback below, this sets continueLoop to
                                // whether LastCompletedDate has a value. With a value, stepping
                                // goes on until the date passes today; without one, only a single
                                // step is taken. Example: a start ten days ago with a 3-day
                                // interval and no completion gives a due date seven days ago.
                                continueLoop = ((schedule.LastCompletedDate.HasValue && schedule.LastCompletedDate.Value.Date > prevDate) && schedule.LastCompletedDate.Value.Date <= dueDate.Date);
                                if (!continueLoop)
                                {
                                    if (schedule.LastCompletedDate.HasValue)
                                        continueLoop = true;
                                }
                            }

                            prevDate = dueDate;
                        }
                    }
                    else
                    {
                        // A date of today or later still moves forward one interval. Example: a
                        // start tomorrow with a weekly unit of 1 gives a due date eight days from
                        // today.
                        switch (schedule.Frequency.Type)
                        {
                            case Intervals.IntervalType.Day:
                                dueDate = dueDate.AddDays(schedule.Frequency.Unit.Value);
                                break;
                            case Intervals.IntervalType.Month:
                                dueDate = dueDate.AddMonths(schedule.Frequency.Unit.Value);
                                break;
                            case Intervals.IntervalType.Week:
                                dueDate = dueDate.AddDays(schedule.Frequency.Unit.Value * 7);
                                break;
                            case Intervals.IntervalType.Year:
                                dueDate = dueDate.AddYears(schedule.Frequency.Unit.Value);
                                break;
                        }
                    }
                }
            }

            // The comparison uses the full DateTime value, so a difference in time of day alone
            // also counts as a change.
            if (schedule.DueDate != dueDate)
            {
                result = true; //need to update the schedules
            }

            schedule.DueDate = dueDate;
            return result;
        }

        /// <summary>
        /// Loads the eco circle with Tenant.Any; if none is found, nothing is changed or saved.
        /// Otherwise the asset id is added, or removed when remove is true, and the circle is
        /// written back under its own TenantId.
        /// </summary>
        private async Task UpdateEcoCircle(string assetId, string ecoCircleId, bool remove = false)
        {
            var ecoCircle = await this.UnitOfWork.GetRepository<EcoCircle>().FindById(Tenant.Any, ecoCircleId, "UpdateEcoCircle");
            if (ecoCircle != null)
            {
                if (!remove)
                {
                    ecoCircle.AddAssetId(assetId);
                }
                else
                {
                    ecoCircle.RemoveAssetId(assetId);
                }

                await this.UnitOfWork.GetRepository<EcoCircle>()
                  .Update(ecoCircle.TenantId, ecoCircle.Id,
                    ecoCircle,
                    "UpdateEcoCircle"
                  );
            }
        }
    }
}

/*
 * Stores and reads forms and workflows as JSON files for a tenant, and builds forms from asset
 * schedules. Reads first list form properties for the tenant's storage-based synchronization
 * target and filter them in memory. When full content is needed, they then load each form
 * separately by FileName. Writes go through SynchronizationManager to the cloud target after the
 * file extension and the serialized JSON are checked. Schedule lookups search harvest exposure
 * verification schedules before process management schedules, and the blackout checks look for
 * completed forms or workflows created inside a template's blackout window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Mapping;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Security;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.Ignite.Synchronization;
using PribeVio.Ignite.Utilities;
using PribeVio.Reporting.Extensions;
using PribeVio.Extensions;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Mapping;
using PribeVio.TESSALink.Model.Measurements;
using PribeVio.TESSALink.Model.Notifications;
using PribeVio.TESSALink.Model.Organization;
using PribeVio.TESSALink.Model.Rules;
using PribeVio.TESSALink.Model.Scheduling;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.WebApi.Messages;
using PribeVio.TESSALink.Domain.ReportScheduleProcessors.DueSchedules;
using PribeVio.TESSALink.Domain.SmtpChangeLogProcessors;

namespace PribeVio.TESSALink.Domain
{
    public partial class FormDomainService : DomainService<Form, FormProjection>, IFormDomainService
    {
        /// <summary>
        /// Returns only what RetrieveProperties lists for the target; unlike GetFormById, it makes
        /// no per-file RetrieveProperty call.
        /// </summary>
        public async Task<Form[]> GetForms(string tenantId)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);
            return (await StorageManagementService.RetrieveProperties<Form>(tenantId, target))
                .ToArray();
        }

        /// <summary>
        /// Only a form whose file name validates with a .json extension is stored; every other
        /// outcome throws InvalidFormJsonException.
        /// </summary>
        public async Task<Form> AddForm(string tenantId, Form form)
        {
            if (!form.HasValidFileName(out var extension))
            {
                throw new InvalidFormJsonException(form);
            }

            if (extension == ".json")
            {
                // Before serialization, the form is given the tenant's coordinates and the current
                // build number.
                var coordinates = await GetTenantCoordinates(tenantId);
                // The stored file is named by form Id plus extension, so Id abc gives abc.json,
                // whereas AddWorkflow uses the entity's FileName.
                var storageFileName = $"{form.Id}{extension}";
                var storeableJson = form.AddGeocoordinates(coordinates)
                    .AddAppVersion(MessageLoggerService.BuildNumber)
                    .ToJson();
                FileNameUtility.AssertValidFileName(storeableJson);

                // The write always targets the cloud, whatever storage-based target the read
                // methods resolve for the tenant.
                var id = await SynchronizationManager.AddFile(tenantId, FormContainerProperties, SynchronizationTarget.Cloud, storageFileName,
                    storeableJson);
                
                // Wait blocks the calling thread until the Add change log is generated, so the
                // form is returned only after that finishes.
                GenerateChangeLog(form, tenantId, SynchronizationEvent.Add, SynchronizationTarget.Cloud).Wait();
                return form;
            }

            throw new InvalidFormJsonException(form);
        }



        /// <summary>
        /// CreateFormFromSchedule: A form is created from a schedule.
        /// CreateFormFromTemplate: A form is created a template (workflow or form template).
        /// These are separate processes and one cannot rely upon the other.
        /// This separation is done to more easily accommodate multi-template workflows.
        /// </summary>
        /// <param name="schedule"></param>
        /// <returns></returns>
        private async Task<IFormTemplate> CreateFormFromSchedule(string tenantId, ITaskSchedule schedule)
        {
            // The schedule type picks the builder: HarvestProcessExposureVerificationSchedule uses
            // the harvest builder, and every other type uses the process management builder.
            var formToCreate = schedule.ScheduleType == ScheduleType.HarvestProcessExposureVerificationSchedule
                ? await InternalBuildHarvestProcessExposureVerificationForm(tenantId, schedule)
                : await InternalBuildProcessManagementForm(tenantId, schedule);

            await AddForm(tenantId, formToCreate);
            // The template is looked up by the new form's FormTemplateId only after the form has
            // been stored.
            var formTemplate = await GetTemplate(tenantId, formToCreate.FormTemplateId);
            return formTemplate;
        }

        public async Task<Form[]> InternalGetFormsById(string tenantId, List<string> ids)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);
            var forms = await InternalGetForms(tenantId, target);
            // Matching is by Id. Ids with no match are dropped without error, and the result keeps
            // the storage order rather than the order of ids.
            return forms.Where(x => ids.Contains(x.Id)).ToArray();
        }

        /// <summary>
        /// When withData is false, the property listing is returned as it is. When true, each form
        /// costs one extra RetrieveProperty read by FileName.
        /// </summary>
        private async Task<Form[]> InternalGetForms(string tenantId, SynchronizationTarget target, bool withData = false)
        {
            var forms = (await StorageManagementService.RetrieveProperties<Form>(tenantId, target))
                .ToArray();

            if (withData)
            {
                foreach (var form in forms)
                {
                    var entireForm = await StorageManagementService.RetrieveProperty<Form>(tenantId,
                        FormContainerProperties, target, form.FileName);
                    // CopyObjectData is called on the listed form with the fully loaded one, and
                    // the listed array is what gets returned.
                    form.CopyObjectData(entireForm);
                }
            }

            return forms;
        }

        /// <summary>
        /// Follows the same checks as AddForm, but stores under workflow.FileName, adds no
        /// coordinates and generates no change log.
        /// </summary>
        public async Task AddWorkflow(string tenantId, Workflow workflow)
        {
            if (!workflow.HasValidFileName(out var extension))
            {
                throw new InvalidWorkflowJsonException(workflow);
            }

            if (extension == ".json")
            {
                var storeableJson = workflow
                    .AddAppVersion(MessageLoggerService.BuildNumber)
                    .ToJson();

                FileNameUtility.AssertValidFileName(storeableJson);

                var id = await SynchronizationManager.AddFile(tenantId, FormContainerProperties, SynchronizationTarget.Cloud, workflow.FileName,
                    storeableJson);
                return;
            }

            throw new InvalidWorkflowJsonException(workflow);
        }

        private async Task<bool> IsValidFormTemplateId(string tenantId, string templateId)
        {
            var template = await GetFormTemplate(tenantId, templateId);
            return template != null;
        }

        private async Task<bool> IsValidWorkflowTemplateId(string tenantId, string templateId)
        {
            var template = await GetWorkflowTemplate(tenantId, templateId);
            return template != null;
        }

        public async Task<bool> IsValidTemplateId(string tenantId, string templateId)
        {
            // Form templates are checked first; because of the short-circuit OR, the workflow
            // template lookup runs only when no form template matches.
            return await IsValidFormTemplateId(tenantId, templateId) || await IsValidWorkflowTemplateId(tenantId, templateId);
        }

        public async Task DeleteAssetsFromForms(string tenantId, string[] assetIds)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);

            var allForms = (await InternalGetForms(tenantId, target)).Cast<IFormProjection>();

            // Each matching form gets RemoveFromForm and its own UpdateForms call, so an empty
            // assetIds array results in no writes.
            var relatedForms = allForms.Where(x => assetIds.Contains(x.AssetId)).ToList();

            foreach (var relatedForm in relatedForms)
            {
                var updatedForm = relatedForm.RemoveFromForm();
                await UpdateForms(tenantId, updatedForm);
            }
        }

        public async Task DeleteLocationsFromForms(string tenantId, List<string> locationIds)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);

            var forms = await InternalGetForms(tenantId, target);

            // Same pattern as DeleteAssetsFromForms, matching on LocationId instead of AssetId.
            var formsRelatedToLocations = forms.Where(x => locationIds.Contains(x.LocationId)).ToList();

            foreach (var relatedForm in formsRelatedToLocations)
            {
                var updatedForm = relatedForm.RemoveFromForm();
                await UpdateForms(tenantId, updatedForm);
            }
        }

        public async Task<string[]> GenerateFormsReport(string tenantId, FormsReportFilter filters)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);
            // Non-reportable asset ids are handed to GetFilteredFormsForReport together with the
            // caller's filters.
            var ignoredAssetIds = await GetNonReportableAssetIds(tenantId);

            var forms = await StorageManagementService.RetrieveProperties<Form>(tenantId, target);
            var filteredForms = forms.GetFilteredFormsForReport(filters, ignoredAssetIds);

            // The report yields the file names of the matching forms, not their Ids or content.
            var ids = filteredForms.Select(x => x.FileName).ToArray();
            return ids;
        }

        public async Task<Form[]> GetFormsById(string tenantId, List<string> ids)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);
            var forms = (await StorageManagementService.RetrieveProperties<Form>(tenantId, target))
                .ToArray();

            var filteredForms = forms.Where(x => ids.Contains(x.Id)).ToArray();
            // result has one slot per matched form, and each slot receives the freshly loaded full
            // form rather than the listed entry.
            Form[] result = new Form[filteredForms.Length];

            for (int i = 0; i < filteredForms.Length; ++i)
            {
                var entireForm = await StorageManagementService.RetrieveProperty<Form>(tenantId,
                    FormContainerProperties, target, filteredForms[i].FileName);
                filteredForms[i].CopyObjectData(entireForm);
                result[i] = entireForm;
            }

            return result;
        }

        public async Task<Form> GetFormById(string tenantId, string id)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);
            var forms = (await StorageManagementService.RetrieveProperties<Form>(tenantId, target)).ToArray();

            // When no listed form has this id, null is returned without any per-file read.
            var itForm = forms.FirstOrDefault(x => x.Id == id);
            if (itForm != null)
            {
                var entireForm = await StorageManagementService.RetrieveProperty<Form>(tenantId,
                        FormContainerProperties, target, itForm.FileName);
                itForm.CopyObjectData(entireForm);
                return entireForm;
            }
            else
            {
                return null;
            }
        }

        public async Task<Form[]> GetFormsOfTasks(string tenantId, string[] taskIds)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);
            var forms = (await StorageManagementService.RetrieveProperties<Form>(tenantId, target))
                .ToArray();

            // Only TaskFeedForm instances whose TaskId is in taskIds are returned; forms of any
            // other type are skipped.
            var taskForms = forms.Where(x => x is TaskFeedForm taskFeedForm && taskIds.Contains(taskFeedForm.TaskId)).ToArray();
            return taskForms;
        }

        public async Task<FormStatus> UpdateFormStatus(string tenantId, string formId, FormStatus status)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);

            // GetFormById returns null for an unknown formId, and form.FileName is read below with
            // no null check.
            var form = await GetFormById(tenantId, formId);

            var hydratedForm = await StorageManagementService.RetrieveProperty<Form>(tenantId, FormContainerProperties,
                target, form.FileName);

            hydratedForm.Status = status;

            // Only Status is changed, but the whole reloaded form is written back under the same
            // file name with the Form.Updated event name and no cancellation.
            await StorageManagementService.UpdateProperty(tenantId,
                CancellationToken.None, "Form.Updated",
                FormContainerProperties, target, form.FileName, hydratedForm);

            return status;
        }

        public async Task DeleteForms(string tenantId, string[] formIds)
        {
            // Deletion by id is handed entirely to SynchronizationManager.
            await SynchronizationManager.DeleteForms(tenantId, formIds);
        }

        private async Task<Tuple<Asset, FormTemplate>> GetAssetScheduleTemplatePair(string tenantId, string assetId, string templateId)
        {
            var asset = await _assetDomainService.GetAsset(tenantId, assetId);
            var formTemplate = await _formTemplateDomainService.GetFormTemplate(tenantId, templateId);
            // Item1 holds the asset and Item2 the form template, each as returned by its own
            // domain service for the given id.
            var tuple = new Tuple<Asset, FormTemplate>(asset, formTemplate);

            return tuple;
        }        

        public async Task<AssetSchedule> GetAssetSchedule(string tenantId, string assetScheduleId)
        {
            var schedules = await _tenantDomainService.GetSchedules(tenantId);
            AssetSchedule schedule;

            // Harvest schedules are searched first, so an Id present in both lists resolves to the
            // harvest schedule. The match gets ScheduleType set to its list before it is returned,
            // and later code uses that value to pick a form builder.
            if (schedules.HarvestProcessExposureVerificationSchedules != null)
            {
                schedule = schedules.HarvestProcessExposureVerificationSchedules.FirstOrDefault(x => x.Id == assetScheduleId);
                if (schedule != null)
                {
                    schedule.ScheduleType = ScheduleType.HarvestProcessExposureVerificationSchedule;
                    return schedule;
                }
            }

            if (schedules.ProcessManagementSchedules != null)
            {
                schedule = schedules.ProcessManagementSchedules.FirstOrDefault(x => x.Id == assetScheduleId);
                if (schedule != null)
                {
                    schedule.ScheduleType = ScheduleType.ProcessManagementSchedule;
                    return schedule;
                }
            }

            // Null is returned when neither list contains the id or both lists are null.
            schedule = null;
            return schedule;
        }

        public async Task<string[]> CreateFormsFromAssetSchedules(string tenantId, List<string> assetScheduleIds)
        {
            var target = await GetStorageBasedSynchronizationTarget(tenantId);
            var assets = await _assetDomainService.GetAssets(tenantId);
            var assetSchedules = new List<AssetSchedule>();

            // Unknown schedule ids are skipped, so the number of forms built can be smaller than
            // assetScheduleIds.
            foreach (var assetScheduleId in assetScheduleIds)
            {
                var schedule = await GetAssetSchedule(tenantId, assetScheduleId);
                if (schedule != null)
                {
                    assetSchedules.Add(schedule);
                }
            }

            var tenant = await _tenantDomainService.GetTenant(tenantId);
            var forms = new List<FormProjection>();

            var templates = new List<FormTemplate>();
            // Both template lists are filtered by the same schedule TemplateId values, so a given
            // id may match a form template, a workflow template or neither.
            var formTemplateIds = assetSchedules.Select(x => x.TemplateId);
            var formTemplates = (await GetFormTemplates(tenantId)).Where(x => formTemplateIds.Contains(x.Id)).ToList();
            templates = new List<FormTemplate>(formTemplates);

            var workflowTemplates = new List<WorkflowTemplate>();
            var workflowTemplateIds = assetSchedules.Select(x => x.TemplateId);
            var template = await GetWorkflowTemplates(tenantId);
            var workflowTemplate = template.Where(x => workflowTemplateIds.Contains(x.Id)).ToList();
            workflowTemplates = new List<WorkflowTemplate>(workflowTemplate);

            List<string> createdFormIds = new List<string>();

            foreach (var assetSchedule in assetSchedules)
            {
                // Both lookups use FirstOrDefault and give null when nothing matches.
                var asset = assets.Where(asset => asset.Id == assetSchedule.AssetId).FirstOrDefault();
                var formTemplate = templates.Where(template => template.Id == assetSchedule.TemplateId).FirstOrDefault();

                var newForm = assetSchedule.ScheduleType == ScheduleType.HarvestProcessExposureVerificationSchedule
                    ? await InternalBuildHarvestProcessExposureVerificationForm(tenantId, assetSchedule)
                    : await InternalBuildProcessManagementForm(tenantId, assetSchedule);

                await AddForm(tenantId, newForm);
                createdFormIds.Add(newForm.Id);

                // workflowTemplate is the filtered list. Its first entry, or null if the list is
                // empty, is passed with 0 as the last argument once for each schedule.
                if (workflowTemplate != null)
                {
                    List<FormProjection> forms2 = await InternalCreateWorkflowFromTemplate(tenantId, asset, workflowTemplate.FirstOrDefault(), 0);

                    if (forms2.Any())
                    {
                        forms.AddRange(forms2);
                        // Ids of workflow forms are added after the schedule's own form id, so
                        // each schedule's ids stay together in createdFormIds.
                        createdFormIds.AddRange(forms2.Select(form => form.Id).ToList());
                    }
                }
            }

            List<string> relatedForms = createdFormIds.ToList();
            // All created ids are announced in a single NotifyFormUpsert call after the loop, not
            // once per form.
            await NotifyFormUpsert(tenantId, relatedForms);

            return createdFormIds.ToArray();
        }

        /// <summary>
        /// Only the first blackout period whose TemplateId equals the schedule's is used; when
        /// there is none, false is returned without any storage read.
        /// </summary>
        private async Task<bool> HasBlackoutPeriod(string tenantId, List<BlackoutPeriod> blackoutPeriods, AssetSchedule schedule)
        {
            BlackoutPeriod blackout = null;
            foreach (var blackoutPeriod in blackoutPeriods)
            {
                if (blackoutPeriod.TemplateId == schedule.TemplateId)
                {
                    blackout = blackoutPeriod;
                    break;
                }
            }

            if (blackout == null)
            {
                return false;
            }

            var target = await GetStorageBasedSynchronizationTarget(tenantId);

            // A form counts when it is Completed, created at or after the start date's midnight
            // and, if an end date exists, at or before the end date's midnight. For example, with
            // a window from the 3rd to the 5th, a form created at 10:00 on the 5th is later than
            // 00:00 on the 5th and is excluded.
            var forms = (await StorageManagementService.RetrieveProperties<Form>(tenantId, target)).Where(x => x.Status == FormStatus.Completed && x.CreatedDate >= blackout.StartDate.Date && (!blackout.EndDate.HasValue || x.CreatedDate <= blackout.EndDate.Value.Date)).ToList();

            if (forms.Count > 0)
            {
                return true;
            }

            // Workflows are read only when no completed form falls in the window, and the same
            // date test is applied to them.
            var workflows = (await GetWorkflows(tenantId)).Cast<Workflow>().Where(x => x.Status == FormStatus.Completed && x.CreatedDate >= blackout.StartDate.Date && (!blackout.EndDate.HasValue || x.CreatedDate <= blackout.EndDate.Value.Date)).ToList();

            if (workflows.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works like HasBlackoutPeriod, but the window is FrequencyCurrentStartDate to
        /// FrequencyCurrentEndDate, and the end bound is applied to every form without a HasValue
        /// test.
        /// </summary>
        private async Task<bool> HasFrequencyBlackoutPeriod(string tenantId, List<BlackoutPeriod> blackoutPeriods, AssetSchedule schedule)
        {
            BlackoutPeriod blackout = null;
            foreach (var blackoutPeriod in blackoutPeriods)
            {
                if (blackoutPeriod.TemplateId == schedule.TemplateId)
                {
                    blackout = blackoutPeriod;
                    break;
                }
            }

            if (blackout == null)
            {
                return false;
            }

            var target = await GetStorageBasedSynchronizationTarget(tenantId);

            var forms = (await StorageManagementService.RetrieveProperties<Form>(tenantId, target)).Where(x => x.Status == FormStatus.Completed && x.CreatedDate >= blackout.FrequencyCurrentStartDate.Date && x.CreatedDate <= blackout.FrequencyCurrentEndDate.Value.Date).ToList();

            if (forms.Count > 0)
            {
                return true;
            }

            // The workflows go through the same frequency window test, reached only when no form
            // qualified.
            var workflows = (await GetWorkflows(tenantId)).Cast<Workflow>().Where(x => x.Status == FormStatus.Completed && x.CreatedDate >= blackout.FrequencyCurrentStartDate.Date && x.CreatedDate <= blackout.FrequencyCurrentEndDate.Value.Date).ToList();

            if (workflows.Count > 0)
            {
                return true;
            }

            return false;
        }
    }
}

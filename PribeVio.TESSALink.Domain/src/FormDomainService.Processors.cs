/*
 * Runs the scheduled background jobs of the form service for one tenant: processing SMTP change
 * logs, producing due and overdue schedule reports, and turning task schedules into forms. Each
 * job collects JobLog entries from its steps, merges them into the tenant's job log and records a
 * success outcome. The SMTP job passes one SmtpChangeLogContext through five steps in a fixed
 * order and saves that context only after all of them return.
 */
using PribeVio.Extensions;
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Logging;
using PribeVio.Reporting.Extensions;
using PribeVio.TESSALink.Domain.ReportScheduleProcessors.BlackoutListing;
using PribeVio.TESSALink.Domain.ReportScheduleProcessors.DueSchedules;
using PribeVio.TESSALink.Domain.ReportScheduleProcessors.OverdueSchedules;
using PribeVio.TESSALink.Domain.SmtpChangeLogProcessors;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Scheduling;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class FormDomainService
    {
        public async Task ProcessSmtpChangeLogs(string tenantId)
        {
            NumberSequence seq = new NumberSequence();
            // The context is built from three tenant lookups, awaited one after another: the first
            // active SMTP settings, the schedules ready to check, and the CSV report candidates.
            SmtpChangeLogContext context = new SmtpChangeLogContext(await GetFirstActiveSmtpSettings(tenantId),
                await GetSchedulesReadyToCheck(tenantId), 
                await _getCsvReportCandicates(tenantId));
            
            List<JobLog> logs = new List<JobLog>();
            // This entry is added to the context itself, not to the local logs list that is merged
            // at the end.
            context.AddLog($"Total {context.ChangeLogs.Count}", JobOutcome.Success, JobLogEntryType.Information, "Initializing", seq);


            try
            {
                // The steps run in this order, and each adds its logs to the list; an exception in
                // any step skips the later steps and SaveContext.
                logs.AddRange(await _sendNotifications(context, tenantId));
                logs.AddRange(await _createXMLForms(context, tenantId));
                logs.AddRange(await _createCSVReports(context, tenantId));
                logs.AddRange(await _updateSchedulesProcessed(context, tenantId));
                logs.AddRange(await _closeDeactivatedNotifications(context, tenantId));

                await SaveContext(context, tenantId);
            }
            catch(Exception e)
            {
                // On failure, the logs gathered so far are still merged and recorded before the
                // exception is rethrown with its original stack.
                Log(tenantId).MergeLogs(logs).Success();
                throw;
            }

            Log(tenantId).MergeLogs(logs).Success();
        }

        public async Task ProcessDueSchedules(string tenantId)
        {
            // Both report jobs share ProcessReportScheduleForms and differ only in the data
            // fetcher type argument.
            var logs = await ProcessReportScheduleForms<DueSchedulesReportDataFetcher>(tenantId);
            Log(tenantId).MergeLogs(logs).Success();
        }

        public async Task ProcessOverdueSchedules(string tenantId)
        {
            var logs = await ProcessReportScheduleForms<OverdueSchedulesReportDataFetcher>(tenantId);
            Log(tenantId).MergeLogs(logs).Success();
        }

        /// <summary>
        /// Including job; for scheduled actions that require both the form and its templates
        /// </summary>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public async Task CreateHarvestPevFormFromSchedule(string tenantId, ITaskSchedule schedule)
        {
            // The template returned here is used to create a further form, and the schedule's last
            // processed date is updated between the two creations.
            var template = await CreateFormFromSchedule(tenantId, schedule);
            await UpdateTaskScheduleLastProcessedDate(tenantId, schedule);
            await CreateFormFromTemplate(tenantId, template);
        }

        /// <summary>
        /// Including job; for scheduled actions that end at creating the first form
        /// </summary>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public async Task CreatePmForm(string tenantId, ITaskSchedule schedule)
        {
            // Unlike CreateHarvestPevFormFromSchedule, no further form is created from the
            // returned template.
            var template = await CreateFormFromSchedule(tenantId, schedule);
            await UpdateTaskScheduleLastProcessedDate(tenantId, schedule);
        }
    }
}

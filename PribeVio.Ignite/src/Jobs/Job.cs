/*
 * A tenant-scoped record of a background job's status, timing, parameters and result attachment,
 * serialized with camel-case JSON names. A job is created either from another IJob for a given
 * tenant, or as a new running job stamped with the current UTC start time. It then ends through
 * SetCompleted or SetFailure, each of which sets the status and the UTC end time. Update
 * overwrites the state from another IJob but does not assign TenantId.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;

namespace PribeVio.Ignite.Jobs
{
    public class Job : DomainEntity, IAggregateRoot, IJob
    {

        #region Properties

        [JsonProperty("attachment")]
        public Attachment Attachment { get; set; }

        [JsonIgnore]
        public TimeSpan? Duration
        {
            // Zero before the job starts. While the job is running, Duration grows with the
            // current UTC time, so it changes between reads; once EndDate is set it stays fixed. A
            // start and an end four minutes apart give four minutes. It assumes StartDate is in
            // UTC, as the factory methods set it.
            get
            {
                if (!StartDate.HasValue) return TimeSpan.Zero;
                else if (!EndDate.HasValue) return DateTime.UtcNow.Subtract(StartDate.Value);
                else return EndDate.Value.Subtract(StartDate.Value);
            }
        }

        [JsonProperty("endDate")]
        public DateTime? EndDate { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("jobType")]
        public JobType JobType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("parameters")]
        public object Parameters { get; set; }

        [JsonProperty("requestedBy")]
        public string RequestedBy { get; set; }

        [JsonProperty("startDate")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("status")]
        public JobStatus Status { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        #endregion

        #region Methods

        public static Job CreateNew(string tenantId, IJob job)
        {
            var result = new Job()
            {
                Attachment = job.Attachment,
                EndDate = job.EndDate,
                Error = job.Error,
                JobType = job.JobType,
                Name = job.Name,
                Parameters = job.Parameters,
                RequestedBy = job.RequestedBy,
                StartDate = job.StartDate,
                Status = job.Status,
                TenantId = tenantId
            };

            return result;
        }

        /// <summary>
        /// The job starts in the Running state with StartDate set to the current UTC time, so
        /// Duration begins counting at once.
        /// </summary>
        public static Job CreateNew(string tenantId, Attachment attachment, JobType jobType, string name, object parameters, string requestedBy)
        {
            var result = new Job()
            {
                Attachment = attachment,
                JobType = jobType,
                Name = name,
                Parameters = parameters,
                RequestedBy = requestedBy,
                StartDate = DateTime.UtcNow,
                Status = JobStatus.Running,
                TenantId = tenantId
            };

            return result;
        }

        public void SetCompleted()
        {
            // Passing null clears any attachment the job already had.
            SetCompleted(null);
        }

        public void SetCompleted(Attachment attachment)
        {
            Attachment = attachment;
            Status = JobStatus.Completed;
            EndDate = DateTime.UtcNow;
        }

        public void SetFailure(Exception exception)
        {
            // Error keeps the full exception text, including the stack trace and inner exceptions,
            // while ErrorMessage keeps only the top-level message. A null exception throws here,
            // before any field changes.
            Error = exception.ToString();
            ErrorMessage = exception.Message;
            Status = JobStatus.Failed;
            EndDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns this so that calls can be chained. TenantId is not assigned, so this path cannot
        /// move a job to another tenant.
        /// </summary>
        public Job Update(IJob job)
        {
            Attachment = job.Attachment;
            EndDate = job.EndDate;
            Error = job.Error;
            ErrorMessage = job.ErrorMessage;
            JobType = job.JobType;
            Name = job.Name;
            Parameters = job.Parameters;
            RequestedBy = job.RequestedBy;
            StartDate = job.StartDate;
            Status = job.Status;

            return this;
        }

        #endregion

    }
}

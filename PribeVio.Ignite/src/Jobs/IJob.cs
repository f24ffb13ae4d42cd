/*
 * Describes a job's read-only state: its type and status, who requested it, its parameters,
 * timing, error details and an attachment.
 */
using System;

namespace PribeVio.Ignite.Jobs
{
    public interface IJob
    {
        Attachment Attachment { get; }
        TimeSpan? Duration { get; }
        DateTime? EndDate { get; }
        string Error { get; }
        string ErrorMessage { get; }
        JobType JobType { get; }
        string Name { get; }
        object Parameters { get; }
        string RequestedBy { get; }
        DateTime? StartDate { get; }
        JobStatus Status { get; }
    }
}

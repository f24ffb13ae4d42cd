/*
 * Read-only task within a job, linked by JobId. It holds assets, forms, assignees, order
 * references, and start and completion data, and it is not an aggregate root.
 */
using PribeVio.Ignite;

using System;

namespace PribeVio.TESSALink.Model.Jobs
{
    public interface IMyJobTask
    {
        MyJobTaskAsset[] Assets { get; }

        IdNameValueObject[] AssignedTo { get; }

        string CompletedBy { get; }

        DateTime? CompletedOn { get; }

        string CustomerPoNumber { get; }

        string Description { get; }

        MyJobTaskForm[] Forms { get; }

        string JobId { get; }

        string LocationId { get; }

        string OrderNumber { get; }

        string StartedBy { get; }

        DateTime? StartedOn { get; }

        MyJobTaskStatus Status { get; }

        /// <summary>
        /// MyJobTaskType has one member, Asset, which is also the zero default.
        /// </summary>
        MyJobTaskType TaskType { get; }

        string Title { get; }
    }


}

/*
 * Read-only job summary with dates that may each be null, a color string and a MyJobStatus; it
 * does not extend IAggregateRoot.
 */
using System;

namespace PribeVio.TESSALink.Model.Jobs
{
    public interface IMyJob
    {
        string Color { get; }

        string CompletedBy { get; }

        DateTime? CompletedDate { get; }

        string CustomerId { get; }

        string Description { get; }

        DateTime? DueBy { get; }

        string Name { get; }

        string Number { get; }

        DateTime? StartDate { get; }

        MyJobStatus Status { get; }
    }


}

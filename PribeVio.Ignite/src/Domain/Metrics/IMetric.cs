/*
 * Describes one recorded operation metric: feature and operation names, user, start and end dates,
 * the request and a previous value, and request and response sizes in bytes.
 */
using System;

namespace PribeVio.Ignite.Domain.Metrics
{
    public interface IMetric : IAggregateRoot
    {
        DateTime EndDate { get; }

        string FeatureName { get; }

        string OperationName { get; }

        object PreviousValue { get; }

        object Request { get; }

        long RequestSizeInBytes { get; }

        long ResponseSizeInBytes { get; }

        DateTime StartDate { get; }

        string UserId { get; }
    }
}

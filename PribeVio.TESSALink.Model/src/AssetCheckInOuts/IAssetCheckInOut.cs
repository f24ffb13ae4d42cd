/*
 * Read-only record of one check-in or check-out of an asset: the operation type, its date, who
 * checked it and who performed it.
 */
using PribeVio.Ignite;

using System;

namespace PribeVio.TESSALink.Model.AssetCheckInOuts
{
    public interface IAssetCheckInOut : IAggregateRoot
    {
        string AssetId { get; }
        IdNameValueObject CheckedBy { get; }
        DateTime OperationDate { get; }
        AssetCheckOperationType OperationType { get; }
        IdNameValueObject PerformedBy { get; }
    }
}

/*
 * Asset entry in a job task, recording how it was added, with a status array that can hold several
 * states; only AddedOn is settable.
 */
using PribeVio.Ignite;

using System;

namespace PribeVio.TESSALink.Model.Jobs
{
    public interface IMyJobTaskAsset : IAggregateRoot
    {
        DateTime? AddedOn { get; set; }
        string AssetId { get; }
        bool IsAddedByBarcode { get; }
        bool IsAddedByChipId { get; }
        bool IsPending { get; }
        MyJobTaskAssetStatus[] Status { get; }
    }
}

/*
 * Read-only history entry of an asset's location, holding location, owner and updater as plain
 * strings, with a date that may be absent.
 */
using PribeVio.Ignite;

using System;

namespace PribeVio.TESSALink.Model.AssetLocationHistories
{
    public interface IAssetLocationHistory : IAggregateRoot

    {
        string AssetId { get; }
        DateTime? Date { get; }
        string LocationName { get; }
        string OwnerName { get; }
        string UpdatedBy { get; }
    }
}

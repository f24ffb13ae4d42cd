/*
 * Hose string at a location, holding its assets both as ids and as Asset objects, plus its
 * operations and current status.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Model.HoseStrings
{
    public interface IHoseString : IAggregateRoot
    {
        string[] AssetIds { get; }

        Asset[] Assets { get; }

        HoseStringOperationStatus CurrentOperationStatus { get; }

        IdNameValueObject Location { get; }

        string LocationId { get; }

        string OperationCurrentTime { get; }

        /// <summary>
        /// The only settable member, so the operations array can be replaced through the interface.
        /// </summary>
        HoseStringOperation[] Operations { get; set; }

        string OperationTotalTime { get; }
    }
}

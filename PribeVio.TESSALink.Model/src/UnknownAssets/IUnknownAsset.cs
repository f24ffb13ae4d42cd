using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.UnknownAssets
{
    /// <summary>
    /// A scan (barcode, chip id or number) that matched no asset, kept with the place it was read.
    /// </summary>
    public interface IUnknownAsset : IAggregateRoot
    {
        string Barcode { get; }
        string ChipId { get; }
        GpsCoordinate Coordinates { get; }
        string Number { get; }
    }
}

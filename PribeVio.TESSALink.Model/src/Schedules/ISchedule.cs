using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Model.Schedules
{
    /// <summary>
    /// One schedule of an asset, shown with the asset's identification, place, owner and tags.
    /// </summary>
    public interface ISchedule : IAggregateRoot
    {
        string AssetId { get; }
        AssetSchedule AssetSchedule { get; }
        string Description { get; }
        string FormName { get; }
        IdNameValueObject FormType { get; }
        string Frequency { get; }
        IdNameValueObject Location { get; }
        string ModelNumber { get; }
        string Number { get; }
        IdNameValueObject Owner { get; }
        string PartNumber { get; }
        string SerialNumber { get; }
        string TagNames { get; }
        IdNameValueObject[] Tags { get; }
    }
}

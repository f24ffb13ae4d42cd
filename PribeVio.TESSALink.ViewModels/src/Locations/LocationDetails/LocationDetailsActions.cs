/*
 * Three-value enum; None comes first, so it is the default value.
 */
namespace PribeVio.TESSALink.ViewModels.Locations.LocationDetails
{
    public enum LocationDetailsActions
    {
        None,
        CreateNew,
        ViewExisting
    }
}

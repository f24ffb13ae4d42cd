/*
 * Lookup view model for measurement units that adds nothing to BaseLookupViewModel.
 */
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.Mobile;

namespace PribeVio.TESSALink.Mobile.Popups
{
    public class UoMViewModel : BaseLookupViewModel<MeasurementUnit>
    {
    }
}

/*
 * Holds a selected Location and a selected owner id, both settable, with an awaitable Load.
 */
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Locations;

namespace PribeVio.TESSALink.ViewModels.Controls.LocationSelection
{
    public interface ILocationSelectionViewModel
    {
        Location SelectedLocation { get; set; }
        string SelectedOwnerId { get; set; }

        Task Load();
    }
}

/*
 * Read-only Nodes of OwnerAndLocationNode, two settable collections of that same type for selected
 * owners and selected locations, and an awaitable Load.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PribeVio.TESSALink.ViewModels.Settings;

namespace PribeVio.TESSALink.ViewModels.CertMap
{
    public interface IOwnerAndLocationSelectionViewModel
    {
        Task Load();

        ObservableCollection<OwnerAndLocationNode> Nodes { get; }
        ObservableCollection<OwnerAndLocationNode> SelectedLocations { get; set; }
        ObservableCollection<OwnerAndLocationNode> SelectedOwners { get; set; }
    }
}

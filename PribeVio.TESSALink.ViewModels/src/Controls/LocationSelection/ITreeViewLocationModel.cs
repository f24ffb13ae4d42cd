/*
 * Location tree node with an id, a name and ChildLocations of concrete TreeViewLocationModel,
 * which allows recursive nesting.
 */
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Controls.LocationSelection
{
    public interface ITreeViewLocationModel
    {
        ObservableCollection<TreeViewLocationModel> ChildLocations { get; set; }
        string Id { get; set; }
        string Name { get; set; }
    }
}

using PribeVio.Ignite;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PribeVio.TESSALink.Model.Locations
{
    /// <summary>
    /// A location in a location tree, with the locations directly below it.
    /// </summary>
    public class LocationNode : ValueObject
    {
        private ILocation _location;
        private ObservableCollection<LocationNode> _subLocations;

        public ILocation Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        public ObservableCollection<LocationNode> SubLocations
        {
            get { return _subLocations; }
            set { SetProperty(ref _subLocations, value); }
        }

        /// <summary>
        /// Turns a flat list of locations into a tree for a picker: one id/name item per location,
        /// holding the items of its child locations as sub-items. A location is a root when it has
        /// no parent or its parent is not in the list. The list order is kept at every level.
        /// </summary>
        public static ObservableCollection<IdNameValueObject> BuildTreeNodes(ObservableCollection<ILocation> locations)
        {
            var items = (locations ?? new ObservableCollection<ILocation>()).Where(n => n != null).ToList();
            var ids = new HashSet<string>(items.Select(n => n.Id));

            var roots = items.Where(n => string.IsNullOrEmpty(n.ParentLocationId) || !ids.Contains(n.ParentLocationId));

            return new ObservableCollection<IdNameValueObject>(roots.Select(n => BuildTreeNode(n, items)));
        }

        private static IdNameValueObject BuildTreeNode(ILocation location, List<ILocation> locations)
        {
            var children = locations
                .Where(n => !string.IsNullOrEmpty(n.ParentLocationId) && n.ParentLocationId == location.Id)
                .Select(n => BuildTreeNode(n, locations))
                .ToList();

            return IdNameValueObject.CreateNew(location.Id, location.Name, children);
        }
    }
}

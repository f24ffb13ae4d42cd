/*
 * Holds one node of an owner and location tree, with child nodes in Children; only IsSelected is
 * routed through the base class's SetProperty.
 */
using System.Collections.Generic;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.ViewModels.Settings
{
    // represents an owner or location node
    public class OwnerAndLocationNode : BindableObject
    {
        private bool isSelected;

        public string Id { get; set; }
        /// <summary>
        /// A null Id gives false rather than throwing.
        /// </summary>
        public bool IsOwner => (Id != null && Id.StartsWith("tenant::"));
        public bool IsEnabled { get; set; }
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }
        public string Name { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Starts empty, so leaf nodes need no null check.
        /// </summary>
        public List<OwnerAndLocationNode> Children { get; set; } = new List<OwnerAndLocationNode>();
    }
}

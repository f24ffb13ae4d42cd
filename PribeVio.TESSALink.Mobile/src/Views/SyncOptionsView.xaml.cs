/*
 * Code-behind for the sync options page. The constructor installs the view model as the binding
 * context, and the two button handlers read it back to change the IsSelected flags of the root
 * nodes in OriginalNodes. ToggleNodeSelection pushes a flag down through every descendant of a
 * node. Because filtered views hold the same node objects as OriginalNodes, these changes appear
 * in whatever list is on screen.
 */
using PribeVio.TESSALink.ViewModels.Settings;
using System;
using System.Linq;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class SyncOptionsView : ContentPage
    {
        public SyncOptionsView(SyncOptionsViewModel viewModel)
        {
            InitializeComponent();
            // The click handlers read this back with an `as` cast, so they do nothing if the
            // binding context is later replaced by some other type.
            BindingContext = viewModel;
        }

        private void SelectAll_Clicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as SyncOptionsViewModel;
            if (viewModel != null)
            {
                foreach (var node in viewModel.OriginalNodes)
                {
                    node.IsSelected = true;
                    ToggleNodeSelection(node, false);
                }
            }
        }

        /// <summary>
        /// Depth-first: each child is set to isSelected and its own subtree is finished before the
        /// next sibling. A null node, null Children or an empty Children list ends that branch.
        /// </summary>
        private void ToggleNodeSelection(OwnerAndLocationNode node, bool isSelected)
        {
            if (node == null || node.Children == null || !node.Children.Any())
            {
                return;
            }

            foreach (var child in node.Children)
            {
                child.IsSelected = isSelected;
                ToggleNodeSelection(child, isSelected);
            }
        }

        private void UnselectAll_Clicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as SyncOptionsViewModel;
            if (viewModel != null)
            {
                // Only the roots of the full tree are walked here, not the possibly filtered Nodes
                // list, so nodes hidden by a filter change too.
                foreach (var node in viewModel.OriginalNodes)
                {
                    node.IsSelected = false;
                    ToggleNodeSelection(node, false);
                }
            }
        }
    }
}

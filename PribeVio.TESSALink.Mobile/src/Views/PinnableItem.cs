using System;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Returns the Type as a SelectableItem with IsSelected and IsPinned options.
    /// </summary>
    public class PinnableItem<T> : SelectableItem<T>
    {
        /// <summary>
        /// Pinned and added-from-parent flags both start false for a newly wrapped item.
        /// </summary>
        public PinnableItem(T item) : base(item)
        {
        }
        bool _isAddedToList;

        /// <summary>
        /// Indicate the selected item was added from a parent object
        /// </summary>
        public bool IsAddedToList
        {
            get => _isAddedToList;
            set => SetProperty(ref _isAddedToList, value);
        }
        /// <summary>
        /// Starts true, so a new item shows as loading until its visual inspection result is set.
        /// </summary>
        bool _isLoadingVisualInspection = true;

        public bool IsLoadingVisualInspection
        {
            get => _isLoadingVisualInspection;
            set => SetProperty(ref _isLoadingVisualInspection, value);
        }
        bool _isPinned;

        /// <summary>
        /// Indicate the selected item was pinned to a list
        /// </summary>
        public bool IsPinned
        {
            get => _isPinned;
            set => SetProperty(ref _isPinned, value);
        }

        /// <summary>
        /// Default label an item carries until an inspection result replaces it.
        /// </summary>
        string _visualInspectionLabel = "Pass Visual";

        public string VisualInspectionLabel
        {
            get => _visualInspectionLabel;
            set => SetProperty(ref _visualInspectionLabel, value);
        }
    }
}

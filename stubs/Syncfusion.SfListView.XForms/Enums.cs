// Stands in for the enums and event arguments of Syncfusion.ListView.XForms (Syncfusion.Xamarin.SfListView package).
using System;
using System.Collections.Generic;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum LoadMoreOption
    {
        None,
        Manual,
        Auto,
        AutoOnScroll
    }

    public enum SwipeDirection
    {
        Left,
        Right
    }

    /// <summary>
    /// Carries only the tapped item in this stub, while the package's tap arguments also report
    /// where the row was tapped and what kind of row it was.
    /// </summary>
    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemAppearingEventArgs : EventArgs
    {
        public ItemAppearingEventArgs(object itemData, int itemIndex)
        {
            ItemData = itemData;
            ItemIndex = itemIndex;
        }

        public object ItemData { get; }

        public int ItemIndex { get; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public SwipeStartedEventArgs(object itemData, int itemIndex, SwipeDirection direction)
        {
            ItemData = itemData;
            ItemIndex = itemIndex;
            SwipeDirection = direction;
        }

        public object ItemData { get; }

        public int ItemIndex { get; }

        public SwipeDirection SwipeDirection { get; }

        /// <summary>
        /// Set to true to keep the item from being swiped.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public SwipeEndedEventArgs(object itemData, int itemIndex, SwipeDirection direction)
        {
            ItemData = itemData;
            ItemIndex = itemIndex;
            SwipeDirection = direction;
        }

        public object ItemData { get; }

        public int ItemIndex { get; }

        public SwipeDirection SwipeDirection { get; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }
}

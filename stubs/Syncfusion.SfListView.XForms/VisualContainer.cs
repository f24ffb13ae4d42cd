// Stands in for Syncfusion.ListView.XForms.VisualContainer and ExtendedScrollView (Syncfusion.Xamarin.SfListView package).
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// The scroll viewer the list's rows scroll in.
    /// </summary>
    public class ExtendedScrollView : ScrollView
    {
    }

    /// <summary>
    /// The panel holding the list's header, rows and footer, inside its scroll viewer.
    /// </summary>
    public class VisualContainer : StackLayout
    {
        internal VisualContainer(ExtendedScrollView scrollOwner)
        {
            ScrollOwner = scrollOwner;
            Spacing = 0;
        }

        public ExtendedScrollView ScrollOwner { get; }
    }

    /// <summary>
    /// One row of the list: the item template's view, tapped to select the item.
    /// </summary>
    public class ListViewItem : ContentView
    {
        internal ListViewItem(object itemData, int itemIndex)
        {
            ItemData = itemData;
            ItemIndex = itemIndex;
        }

        public object ItemData { get; }

        public int ItemIndex { get; }
    }
}

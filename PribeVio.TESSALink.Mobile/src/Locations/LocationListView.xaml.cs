using System;
using PribeVio.TESSALink.ViewModels.Locations.LocationList;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Locations
{
    /// <summary>
    /// Classic location list: search by name and parent location, open, delete or create a location,
    /// or view the listed locations as a tree.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationListView : ContentPage
    {
        public LocationListView()
        {
            InitializeComponent();

            Appearing += LocationListView_Appearing;
        }

        private void LocationListView_Appearing(object sender, EventArgs e)
        {
            ((ILocationListViewModel)BindingContext).Load();
        }
    }
}

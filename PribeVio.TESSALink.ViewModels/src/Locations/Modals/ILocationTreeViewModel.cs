/*
 * A settable tree of LocationNode items in Data; ViewLocationDetails passes a Location to open.
 */
using System;
using System.Collections.ObjectModel;
using PribeVio.TESSALink.Model.Locations;

namespace PribeVio.TESSALink.ViewModels.Locations.Modals
{
    public interface ILocationTreeViewModel
    {
        event Action<Location> ViewLocationDetails;

        ObservableCollection<LocationNode> Data { get; set; }
    }
}

/*
 * Location detail contract: Data, Id, IsNew, RefreshCommand and the Load, Refresh and Unload
 * lifecycle. DataLoaded carries the Location, and LocationSaved and RefreshRequested have no
 * payload.
 */
using System;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Locations;

namespace PribeVio.TESSALink.ViewModels.Locations.LocationDetails
{
    public interface ILocationDetailViewModel
    {
        event Action<Location> DataLoaded;
        event Action LocationSaved;
        event Action RefreshRequested;

        Location Data { get; }
        string Id { get; set; }
        bool IsNew { get; }

        RelayCommand RefreshCommand { get; }

        void Load();
        void Refresh();
        void Unload();
    }
}

/*
 * SelectParentLocation is a Func event that takes two strings and returns a Task of Location, so
 * the list awaits the subscriber's pick. With several subscribers, only the last one's result
 * comes back.
 */
using System;
using System.Threading.Tasks;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Locations;

namespace PribeVio.TESSALink.ViewModels.Locations.LocationList
{
    public interface ILocationListViewModel
    {
        event Action DataLoaded;
        event Action RefreshRequested;
        event Func<string, string, Task<Location>> SelectParentLocation;

        RelayCommand SearchCommand { get; }

        void Load();
        Task LoadOwners();
        void Refresh();
    }
}

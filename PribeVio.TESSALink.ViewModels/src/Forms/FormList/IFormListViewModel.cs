/*
 * Form list contract: a free-text SearchCommand, synchronous SearchByBarcode and params
 * SearchByTag, an awaitable LoadOwners, Load and Refresh, and data, refresh and scan events with
 * no payload.
 */
using System;
using System.Threading.Tasks;
using PribeVio.Ignite.ViewModels;

namespace PribeVio.TESSALink.ViewModels.Forms.FormList
{
    public interface IFormListViewModel
    {
        event Action DataLoaded;
        event Action RefreshRequested;
        event Action ScanBarcode;
        event Action ScanChip;

        RelayCommand SearchCommand { get; }

        void Load();
        Task LoadOwners();
        void Refresh();
        void SearchByBarcode(string barcode);
        void SearchByTag(params string[] tag);
    }
}

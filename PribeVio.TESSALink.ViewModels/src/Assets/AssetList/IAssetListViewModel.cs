/*
 * Contract for an asset list view model. It offers free-text, barcode, tag-array and search-more
 * commands, the Load and Refresh lifecycle, owner and location loading, and many events. Every
 * modal event passes an ObservableCollection of IAssetProjection, so a handler receives the whole
 * selection at once. SelectCategory and SelectLocation are Func events: the view model awaits a
 * Tag array or a Location that the subscriber returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetList
{
    public interface IAssetListViewModel
    {
        event Action<IAssetProjection> AddAssetToMyList;
		event Action<ObservableCollection<IAssetProjection>> ApplyAssetTemplateModal;
        event Action<ObservableCollection<IAssetProjection>> ApplyAttachmentsModal;
        event Action<ObservableCollection<IAssetProjection>> ApplyReorderModal;
        event Action<ObservableCollection<IAssetProjection>> BeginContinueWorkflowModal;
        event Action<ObservableCollection<IAssetProjection>> CheckInOutModal;
        event Action CreateNew;
        event Action DataLoaded;
        event Action<ObservableCollection<IAssetProjection>> EditAssetPropertiesModal;
        event Action<ObservableCollection<IAssetProjection>> FillFormModal;
        event Action RefreshRequested;
        event Action ScanBarcode;
        event Action ScanChip;
        /// <summary>
        /// A multicast Func delegate returns only the last subscriber's result, and with no
        /// subscribers the event is null.
        /// </summary>
        event Func<Task<Tag[]>> SelectCategory;
        event Func<string, string, Task<Location>> SelectLocation;

        RelayCommand<string> SearchByBarcodeCommand { get; }
        RelayCommand<string[]> SearchByTagCommand { get; }
        RelayCommand SearchCommand { get; }
        RelayCommand SearchMoreCommand { get; }

        void ClearLocation();
        void Load();
        void LoadLocations();
        Task LoadOwners();
        void Refresh();
    }
}

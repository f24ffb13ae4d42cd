/*
 * Contract for a personal asset list. Each modal event passes an ObservableCollection of
 * projections, while RemoveAssetFromMyList passes a single projection. CurrentAction is settable
 * and OriginalData is read-only. SearchByBarcode and SearchByTag are synchronous, and SearchByTag
 * uses params so it accepts one tag or many.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using System;
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Assets.MyAssetList
{
    public interface IMyAssetListViewModel
    {
        event Action<ObservableCollection<IAssetProjection>> ApplyAssetTemplateModal;
        event Action<ObservableCollection<IAssetProjection>> ApplyAttachmentsModal;
        event Action<ObservableCollection<IAssetProjection>> ApplyReorderModal;
        event Action<ObservableCollection<IAssetProjection>> CheckInOutModal;
        event Action<ObservableCollection<IAssetProjection>> EditAssetPropertiesModal;
        event Action<ObservableCollection<IAssetProjection>> FillFormModal;
        event Action RefreshRequested;
        event Action<IAssetProjection> RemoveAssetFromMyList;
        event Action ScanBarcode;
        event Action ScanChip;

        /// <summary>
        /// Resolves to the MyAssetListActions enum in this namespace, where Load rather than None
        /// is the zero value.
        /// </summary>
        MyAssetListActions CurrentAction { get; set; }
        ObservableCollection<IAssetProjection> OriginalData { get; }
        RelayCommand RefreshCommand { get; }

        void Load();
        void Refresh();
        void SearchByBarcode(string barcode);
        void SearchByTag(params string[] tag);
    }
}

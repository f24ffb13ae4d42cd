/*
 * Load takes an Asset and SetAssetSchedule takes an AssetSchedule. Completed and MultipleCompleted
 * each carry an AssetSchedule, and IsMultiple is read-only.
 */
using System;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals.SaveAndFillForm
{
    public interface ISaveAndFillFormViewModel
    {
        event Action<AssetSchedule> Completed;
        event Action<AssetSchedule> MultipleCompleted;
        bool IsMultiple { get; }
        void Load(Asset asset);
        void SetAssetSchedule(AssetSchedule assetSchedule);
    }
}

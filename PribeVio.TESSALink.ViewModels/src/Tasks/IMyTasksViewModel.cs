/*
 * Declares the same asset-list event as IAllTasksViewModel, carrying an IAsset array.
 */
using PribeVio.TESSALink.Model.Assets;
using System;

namespace PribeVio.TESSALink.ViewModels.Tasks
{
    public interface IMyTasksViewModel
    {
        event Action<IAsset[]> AddAssetsToMyList;
    }
}

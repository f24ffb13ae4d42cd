/*
 * Declares a tasks view model whose settable selection is typed as concrete Asset, not IAsset.
 */
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Tasks
{
    public interface ITasksViewModel
    {
        Asset[] SelectedAssets { get; set; }

        void Load();
    }
}

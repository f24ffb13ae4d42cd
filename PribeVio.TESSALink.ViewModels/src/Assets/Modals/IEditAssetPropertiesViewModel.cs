/*
 * Adds IsDirty, a method rather than a property, beside the Assets collection and the asynchronous
 * Load.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface IEditAssetPropertiesViewModel
    {
        ObservableCollection<IAssetProjection> Assets { get; set; }
        bool IsDirty();
        Task Load();
    }
}

/*
 * Contract for applying a template to a set of asset projections. GetAssetTemplates looks
 * templates up asynchronously by manufacturer id, tag ids, model number and part number, and
 * IsCompleted is settable.
 */
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Assets;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface IApplyAssetTemplateViewModel
    {
        bool IsCompleted { get; set; }
        ObservableCollection<IAssetProjection> Assets { get; set; }
        Task<IAssetTemplate[]> GetAssetTemplates(string manufacturerId, string[] tagIds, string modelNumber, string partNumber);
        void Load();
    }
}

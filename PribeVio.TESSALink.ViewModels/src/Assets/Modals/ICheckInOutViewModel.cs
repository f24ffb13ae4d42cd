/*
 * Same shape as IApplyAttachmentsViewModel: a settable Assets collection and an asynchronous Load.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface ICheckInOutViewModel
    {
        ObservableCollection<IAssetProjection> Assets { get; set; }
        Task Load();
    }
}

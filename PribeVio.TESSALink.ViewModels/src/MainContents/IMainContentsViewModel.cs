/*
 * Read-only ItemsOnMyList count; LoadDependentRecords takes a redirect flag that defaults to true
 * when omitted.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.MainContents
{
    public interface IMainContentsViewModel
    {
        int ItemsOnMyList { get; }
        void Load();
        Task LoadDependentRecords(bool redirect = true);
    }
}

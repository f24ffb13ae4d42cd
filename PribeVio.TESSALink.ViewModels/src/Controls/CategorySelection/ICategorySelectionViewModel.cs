/*
 * A settable SelectedTags array and an awaitable Load make up this contract.
 */
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.ViewModels.Controls.CategorySelection
{
    public interface ICategorySelectionViewModel
    {
        Tag[] SelectedTags { get; set; }
        Task Load();
    }
}

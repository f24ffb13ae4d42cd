/*
 * Declares a workflow detail view model with a read-only RelayCommand for refreshing and Load.
 */
using PribeVio.Ignite.ViewModels;

namespace PribeVio.TESSALink.ViewModels.Workflows
{
    public interface IWorkflowDetailViewModel
    {
        RelayCommand RefreshCommand { get; }

        void Load();
    }
}

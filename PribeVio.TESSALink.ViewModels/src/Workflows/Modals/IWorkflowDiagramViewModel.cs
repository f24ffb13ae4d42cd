
/*
 * Declares a workflow diagram modal view model whose only member is Load.
 */
namespace PribeVio.TESSALink.ViewModels.Workflows.Modals
{
    public interface IWorkflowDiagramViewModel
    {
        void Load();
    }
}

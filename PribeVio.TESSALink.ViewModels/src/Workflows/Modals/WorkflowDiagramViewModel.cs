/*
 * Holds the application manager and navigation service for the workflow diagram modal. Null for
 * either throws TESSALinkException, and the current user goes to the base ViewModel.
 */
namespace PribeVio.TESSALink.ViewModels.Workflows.Modals
{
    using Ignite;
    using Ignite.ViewModels;

    public partial class WorkflowDiagramViewModel : ViewModel, IWorkflowDiagramViewModel
    {
        private readonly IApplicationManager _applicationManager;
        private readonly INavigationService _navigationService;

        public WorkflowDiagramViewModel(IApplicationManager applicationManager, INavigationService navigationService, ICurrentUser currentUser)
            : base(currentUser)
        {
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
        }
    }
}

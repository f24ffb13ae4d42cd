using PribeVio.TESSALink.Model.Jobs;

namespace PribeVio.TESSALink.Mobile.Views.Shared
{
    /// <summary>
    /// Carries what the form details view needs to open a form: the form (or schedule / workflow)
    /// row, the list it was opened from (refreshed after a change), the job and task it belongs
    /// to, and how it was opened: as a batch, from a workflow's details, or for the workflows of a
    /// mass action (WorkflowIds). Values a constructor does not take stay null / false.
    /// </summary>
    public class AssetFormDetailsViewMessage
    {
        public AssetFormDetailsViewMessage(AssetFormListItemViewModel assetFormListItemViewModel, AssetFormListViewModel assetFormListViewModel)
        {
            AssetFormListItemViewModel = assetFormListItemViewModel;
            AssetFormListViewModel = assetFormListViewModel;
        }

        public AssetFormDetailsViewMessage(AssetFormListItemViewModel assetFormListItemViewModel, AssetFormListViewModel assetFormListViewModel, MyJob myJob, MyJobTask myJobTask)
            : this(assetFormListItemViewModel, assetFormListViewModel)
        {
            MyJob = myJob;
            MyJobTask = myJobTask;
        }

        public AssetFormDetailsViewMessage(AssetFormListItemViewModel assetFormListItemViewModel, AssetFormListViewModel assetFormListViewModel, bool isFromWorkflowDetails)
            : this(assetFormListItemViewModel, assetFormListViewModel)
        {
            IsFromWorkflowDetails = isFromWorkflowDetails;
        }

        public AssetFormDetailsViewMessage(AssetFormListItemViewModel assetFormListItemViewModel, bool isBatchAction, MyJob myJob, MyJobTask myJobTask)
            : this(assetFormListItemViewModel, (AssetFormListViewModel)null, myJob, myJobTask)
        {
            IsBatchAction = isBatchAction;
        }

        public AssetFormDetailsViewMessage(AssetFormListItemViewModel assetFormListItemViewModel, string[] workflowIds, MyJob myJob, MyJobTask myJobTask)
            : this(assetFormListItemViewModel, (AssetFormListViewModel)null, myJob, myJobTask)
        {
            WorkflowIds = workflowIds;
        }

        /// <summary>
        /// Opened from a task's form register: the register is kept as the page to go back to.
        /// </summary>
        public AssetFormDetailsViewMessage(AssetFormListItemViewModel assetFormListItemViewModel, AssetFormRegistryViewModel assetFormRegistryViewModel)
        {
            AssetFormListItemViewModel = assetFormListItemViewModel;
            AssetFormRegistryViewModel = assetFormRegistryViewModel;
        }

        public AssetFormListItemViewModel AssetFormListItemViewModel { get; set; }
        public AssetFormListViewModel AssetFormListViewModel { get; set; }
        public AssetFormRegistryViewModel AssetFormRegistryViewModel { get; set; }
        public bool IsBatchAction { get; set; }
        public bool IsFromWorkflowDetails { get; set; }
        public MyJob MyJob { get; set; }
        public MyJobTask MyJobTask { get; set; }
        public string[] WorkflowIds { get; set; }
    }
}

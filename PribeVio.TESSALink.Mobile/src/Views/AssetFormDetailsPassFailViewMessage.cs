/*
 * Bundles everything needed to show a form's pass/fail details as one object with settable
 * properties: the form, its list view model, the job and job task, and optional batch details
 * (asset ids, workflow ids, a workflow template id and a batch flag).
 */
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Jobs;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class AssetFormDetailsPassFailViewMessage
    {
        /// <summary>
        /// Full constructor; the two arrays are stored by reference, so later changes to the
        /// caller's arrays show through this object.
        /// </summary>
        public AssetFormDetailsPassFailViewMessage(Form form, AssetFormListViewModel assetFormListViewModel, string[] assetIds, string workflowTemplateId, MyJob myJob, MyJobTask myJobTask,  bool isBatchAction, string[] workflowIds)
        {
            Form = form;
            AssetFormListViewModel = assetFormListViewModel;
            AssetIds = assetIds;
            WorkflowTemplateId = workflowTemplateId;
            MyJob = myJob;
            MyJobTask = myJobTask;          
            IsBatchAction = isBatchAction;
            WorkflowIds = workflowIds;          
        }

        /// <summary>
        /// Short constructor: AssetIds, WorkflowIds and WorkflowTemplateId stay null and
        /// IsBatchAction stays false, so readers must handle those defaults.
        /// </summary>
        public AssetFormDetailsPassFailViewMessage(Form form, AssetFormListViewModel assetFormListViewModel, MyJob myJob, MyJobTask myJobTask)
        {
            Form = form;
            AssetFormListViewModel = assetFormListViewModel;
            MyJob = myJob;
            MyJobTask = myJobTask;
        }
        public AssetFormListViewModel AssetFormListViewModel { get; set; }
        public string[] AssetIds { get; set; }
        public Form Form { get; set; }
        public bool IsBatchAction { get; set; }
        public MyJob MyJob { get; set; }
        public MyJobTask MyJobTask { get; set; }
        public string[] WorkflowIds { get; set; }
        public string WorkflowTemplateId { get; set; }            
    }
}

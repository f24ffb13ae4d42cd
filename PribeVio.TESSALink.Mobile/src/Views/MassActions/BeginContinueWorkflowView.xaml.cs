using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Model.Jobs;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views.MassActions
{
    /// <summary>
    /// Mass action page: continue the in-progress workflows of the chosen assets or start a new
    /// workflow from a template. Its view model lives in BeginContinueWorkflowViewModel.cs.
    /// </summary>
    public partial class BeginContinueWorkflowView : ExtendedContentPage
    {
        public BeginContinueWorkflowView(BeginContinueWorkflowViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.CancelCommand;
        }

        private void SearchText_Changed(object sender, TextChangedEventArgs e)
        {
            (BindingContext as BeginContinueWorkflowViewModel)?.FilterItems();
        }

        private async void NavigateHome(object sender, System.EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }
    }

    /// <summary>
    /// The chosen assets, with the job and job task when the action starts from a task register.
    /// </summary>
    public class BeginContinueWorkflowViewMessage
    {
        public BeginContinueWorkflowViewMessage(string[] assetIds, MyJob myJob = null, MyJobTask myJobTask = null)
        {
            AssetIds = assetIds;
            MyJob = myJob;
            MyJobTask = myJobTask;
        }

        public string[] AssetIds { get; set; }

        public MyJob MyJob { get; set; }

        public MyJobTask MyJobTask { get; set; }
    }
}

/*
 * Loads the bound workflow detail view model each time the page appears and reruns its refresh
 * command on pull-to-refresh. The view model reference is stored only by the Appearing handler, so
 * a refresh relies on the page having appeared first.
 */
using System;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels.Workflows;

using Syncfusion.SfPullToRefresh.XForms;

using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.TabView;
using System.Linq;
using PribeVio.Ignite.Extensions;
using PribeVio.TESSALink.Model;
using Syncfusion.ListView.XForms;

namespace PribeVio.TESSALink.Mobile.Workflows
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class WorkflowDetailView : BasePage
    {
        IWorkflowDetailViewModel _workflowDetailViewModel;
        public WorkflowDetailView()
        {
            InitializeComponent();
            Appearing += WorkflowDetailView_Appearing;
            pullToRefresh.Pulling += PullToRefresh_Pulling;
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
        }

        private void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            // The indicator is cleared as soon as Execute returns, which may be before any
            // asynchronous work the command starts has finished.
            pullToRefresh.IsRefreshing = true;
            _workflowDetailViewModel.RefreshCommand.Execute(null);
            pullToRefresh.IsRefreshing = false;
        }

        private void PullToRefresh_Pulling(object sender, PullingEventArgs args)
        {
            // Keeping Cancel false lets every pull go on to raise Refreshing.
            args.Cancel = false;
        }

        private void WorkflowDetailView_Appearing(object sender, EventArgs e)
        {
            // The cast throws if the binding context is some other type.
            _workflowDetailViewModel = (IWorkflowDetailViewModel)this.BindingContext;
            _workflowDetailViewModel.Load();
        }
    }
}

/*
 * Code-behind for the task list page. It binds the page to its view model and redraws the list's
 * items whenever the view model raises RefreshListViewCommand. When the page appears while
 * RefreshOnAppearing is set, it reloads the data through the background processing service.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Mobile.Components;
using System;
using PribeVio.TESSALink.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;

namespace PribeVio.TESSALink.Mobile.Views
{
	/// <summary>
	/// The grid view.
	/// </summary>
	public partial class TaskListView : ExtendedContentPage
	{
		public TaskListView(TaskListViewModel taskListViewModel)
		{
			InitializeComponent();
			taskListViewModel.RefreshListViewCommand += () => { listView.RefreshListViewItem(-1, -1, false);};

			BindingContext = taskListViewModel;

			//when this view appears and is marked for refresh, data reloads
			this.Appearing += TaskListView_Appearing;
		}


		private async void NavigateHome(object sender, EventArgs e)
		{
			Shell rootPage = Application.Current.MainPage as Shell;
			if (rootPage != null)
			{
				await rootPage.Navigation.PopToRootAsync(false);
			}
		}

		private void ShowMenu(object sender, EventArgs e)
		{
			Shell rootPage = Application.Current.MainPage as Shell;
			if (rootPage != null)
			{
				rootPage.FlyoutIsPresented = true;
			}
		}

		/// <summary>
		/// The flag is cleared before the reload is queued on the main thread, so the page
		/// appearing again before the load runs does not queue a second one.
		/// </summary>
		private void TaskListView_Appearing(object sender, EventArgs e)
		{
			if (RefreshOnAppearing)
			{
				dynamic viewModel = BindingContext;
				if (viewModel is TaskListViewModel)
				{
					RefreshOnAppearing = false;
					Device.BeginInvokeOnMainThread(async ()=> await App.BackgroundProcessingService.Run(async () => await ((TaskListViewModel)viewModel).LoadView(), false));
				}
			}
		}


	}
}

/*
 * Shows an asset registry screen whose view model receives RFID tag and barcode reads from the
 * app, but only while the page is visible. The first appearance with the refresh flag set loads
 * the view model through the background processing service. The options view model gets a link to
 * the page's view model, so the modal menu works on the same data. Going home asks before
 * discarding a changed job task. A small message type carries a job task, with or without its job.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetRegistryView : ExtendedContentPage
    {
        /// <summary>
        /// Opened modally by ShowMenu; the constructor links it to this page's view model first.
        /// </summary>
        public AssetRegistryOptionsViewModel AssetRegistryOptionsViewModel { get; set; }

        public AssetRegistryView(AssetRegistryViewModel assetRegistryViewModel, AssetRegistryOptionsViewModel assetRegistryOptionsViewModel)
        {
            InitializeComponent();

            Appearing += AssetRegistryView_Appearing;
            Disappearing += AssetRegistryView_Disappearing;

            BindingContext = assetRegistryViewModel;
            AssetRegistryOptionsViewModel = assetRegistryOptionsViewModel;
            // Set before the page can appear, so the options menu and this page act on one view
            // model instance.
            AssetRegistryOptionsViewModel.AssetRegistryViewModel = BindingContext as AssetRegistryViewModel;
            GoBackCommand = assetRegistryViewModel.GoBackCommand;

            // The view model raises this to have the list view redraw its items, without the view
            // model calling the control itself.
            assetRegistryViewModel.RefreshListViewCommand += (() => {

                listView.RefreshListViewItem(-1, -1, false);

            });

        }

        private async void App_OnTagRead(string[] chipIds)
        {

            if (BindingContext is AssetRegistryViewModel viewModel)
            {

                viewModel.OnTagRead(chipIds);
            }
        }

        private void App_OnBarcodeRead(string barcode)
        {
            if (BindingContext is AssetRegistryViewModel viewModel)
            {
                viewModel.OnBarcodeRead(barcode);
            }
        }

        private void AssetRegistryView_Appearing(object sender, EventArgs e)
        {

            // Subscribed on each Appearing and removed on Disappearing, so only the visible screen
            // handles tag and barcode reads and the handlers are never attached twice.
            App.OnTagRead += App_OnTagRead;
            App.OnBarcodeRead += App_OnBarcodeRead;

            if (RefreshOnAppearing)
            {


                if (BindingContext is AssetRegistryViewModel viewModel)
                {

                    // Cleared before the load is queued, so later Appearing events, such as
                    // returning from the options modal, do not reload unless the flag is set
                    // again.
                    RefreshOnAppearing = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        await App.BackgroundProcessingService.Run(async () => await viewModel.LoadView(), false);
                    });


                }
            }

        }

        private void AssetRegistryView_Disappearing(object sender, EventArgs e)
        {

            App.OnTagRead -= App_OnTagRead;
            App.OnBarcodeRead -= App_OnBarcodeRead;

        }



        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                if (BindingContext is AssetRegistryViewModel viewModel)
                {

                    // Only a dirty job task triggers the prompt; answering no leaves the user on
                    // this page with the changes kept.
                    if (viewModel.JobTask.GetIsDirty())
                    {

                        if (await App.AlertService.ShowYesNoQuestion($"Do you want to discard the changes?"))
                        {

                            // Pops every page above the shell's root without animation.
                            await shell.Navigation.PopToRootAsync(false);

                        }

                    }



                    else
                    {

                        await shell.Navigation.PopToRootAsync(false);

                    }


                }
            }

        }



        private async void ShowMenu(object sender, EventArgs e)
        {

            await App.NavigationService.NavigateModalAsync("AssetRegistryOptionsView", AssetRegistryOptionsViewModel, true);

        }



    }

    public class AssetRegistryViewMessage
    {
        public AssetRegistryViewMessage(MyJob myJob, MyJobTask myJobTask)
        {
            MyJob = myJob;
            MyJobTask = myJobTask;
        }

        /// <summary>
        /// With this constructor MyJob stays null, so receivers must allow for a missing job.
        /// </summary>
        public AssetRegistryViewMessage(MyJobTask myJobTask)
        {

            MyJobTask = myJobTask;
        }

        public MyJob MyJob { get; set; }

        public MyJobTask MyJobTask { get; set; }
    }
}

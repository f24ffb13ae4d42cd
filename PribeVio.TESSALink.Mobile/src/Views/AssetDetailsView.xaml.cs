/*
 * Hosts the asset details form. The constructor binds the view model, hands its GoBackCommand to
 * the page, and gives every enabled Field the full list of enabled Fields found in the layout
 * tree. When the page appears with RefreshOnAppearing set, it clears and reloads the model from
 * ListItem. The home button asks before leaving a page whose model has unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetDetailsView : ExtendedContentPage
    {
        public AssetDetailsView(AssetDetailsViewModel viewModel)
        {
            {
                InitializeComponent();

                BindingContext = viewModel;

                GoBackCommand = viewModel.GoBackCommand;

                // Collected once here, so fields enabled later are not in the list.
                var fields = GetFields(mainStackLayout);

                fields.ForEach(x => x.Fields = fields);
            }

            Appearing += AssetDetailsView_Appearing;
        }

        /// <summary>
        /// The flag is cleared before the reload is queued, so one request causes one reload even
        /// if the page appears again before it runs.
        /// </summary>
        private void AssetDetailsView_Appearing(object sender, EventArgs e)
        {
            if (RefreshOnAppearing)
            {
                var bindingContext = BindingContext;

                if (bindingContext is AssetDetailsViewModel viewModel)
                {
                    RefreshOnAppearing = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.BackgroundProcessingService.Run(
                            async () =>
                            {
                                // Model stays null until Load finishes, and NavigateHome treats
                                // that state as having no changes.
                                viewModel.Model = null;

                                await viewModel.Load(viewModel.ListItem);
                            },
                            false);
                    });
                }
            }
        }

        /// <summary>
        /// Walks the layout depth first in child order, adding enabled Fields and descending into
        /// nested layouts; disabled Fields and other views are skipped.
        /// </summary>
        private List<Field> GetFields(Layout<View> layout)
        {
            var list = new List<Field>();

            if (layout.Children.Any())
            {
                foreach (var item in layout.Children)
                {
                    if (item is Field field && field.IsEnabled)
                    {
                        list.Add(field);
                    }
                    else if (item is Layout<View> nestedLayout)
                    {
                        list.AddRange(GetFields(nestedLayout));
                    }
                }
            }

            return list;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            var mainPage = Xamarin.Forms.Application.Current.MainPage;

            if (mainPage is Shell shell)
            {
                // If the binding context is not this view model, the home button does nothing.
                if (BindingContext is AssetDetailsViewModel viewModel)
                {
                    // Model is briefly null during a refresh; there are then no changes to
                    // discard.
                    if (viewModel.Model != null && viewModel.Model.GetIsDirty())
                    {
                        var discardChanges = await App.AlertService.ShowYesNoQuestion($"Do you want to discard the changes?");

                        if (!discardChanges)
                        {
                            return;
                        }
                    }

                    // Reached when there are no changes or the user agreed to discard them.
                    await shell.Navigation.PopToRootAsync(false);
                }
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            var mainPage = Xamarin.Forms.Application.Current.MainPage;

            if (mainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}

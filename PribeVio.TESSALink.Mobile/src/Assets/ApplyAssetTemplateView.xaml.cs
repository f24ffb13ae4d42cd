/*
 * Code-behind for a page that reloads its view model each time it appears and opens lookup popups
 * for manufacturer, tags, model number and part number. Each handler builds a lookup view model
 * that points back at the page's binding context and names, as a string, the property the choice
 * is written to. It calls Load on that view model and then pushes a popup bound to it. The model
 * and part number lookups also take the current manufacturer, tag and model selections, so earlier
 * choices feed later lookups.
 */
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ApplyAssetTemplateView : ContentPage
    {


        #region Constructor(s)
        public ApplyAssetTemplateView()
        {
            InitializeComponent();
            // Appearing can fire more than once over the page's life, so Load runs on every
            // appearance and not only once after construction.
            this.Appearing += ApplyAssetTemplateView_Appearing;
        }
        #endregion

        private void ApplyAssetTemplateView_Appearing(object sender, EventArgs e)
        {
            (this.BindingContext as IApplyAssetTemplateViewModel).Load();
        }

        private async void ShowManufacturerPopup(object sender, EventArgs e)
        {
            // ValueProperty and ListDataProperty hold property names taken with nameof, so
            // renaming those view model properties keeps these strings in step.
            var viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = this.BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(ApplyAssetTemplateViewModel.SelectedManufacturer),
                ListDataProperty = nameof(ApplyAssetTemplateViewModel.Manufacturers),
            };
            viewModel.Load();

            await this.Navigation.PushPopupAsync(
                new ManufacturerPopup
                {
                    BindingContext = viewModel
                }
            );
        }

        private async void ShowTagsPopup(object sender, EventArgs e)
        {

            var viewModel = new TagLookupViewModel()
            {
                CallingPageBindingContext = this.BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(ApplyAssetTemplateViewModel.SelectedTags),
                ListDataProperty = nameof(ApplyAssetTemplateViewModel.Tags),
            };
            viewModel.Load();

            await this.Navigation.PushPopupAsync(
                new TagsPopup
                {
                    BindingContext = viewModel
                }
            );
        }

        private async void ShowModelNumberPopup(object sender, EventArgs e)
        {
            var model = this.BindingContext as ApplyAssetTemplateViewModel;
            // Unlike the manufacturer and tag lookups, this one sets no ListDataProperty and
            // instead passes the current selections as filter values.
            var viewModel = new ModelNumberLookupViewModel()
            {
                CallingPageBindingContext = model,
                ManufacturerId = model.SelectedManufacturer?.Id,
                TagIds = model.SelectedTags?.Select(x => x.Id).ToArray(),
                ValueProperty = nameof(ApplyAssetTemplateViewModel.SelectedModelNumber),
            };
            viewModel.Load();

            await this.Navigation.PushPopupAsync(
                new ModelNumberPopup
                {
                    BindingContext = viewModel
                }
            );
        }

        private async void ShowPartNumberPopup(object sender, EventArgs e)
        {
            var model = this.BindingContext as ApplyAssetTemplateViewModel;
            var viewModel = new PartNumberLookupViewModel()
            {
                CallingPageBindingContext = this.BindingContext as Ignite.ViewModels.ViewModel,
                ManufacturerId = model.SelectedManufacturer?.Id,
                ModelNumber = model.SelectedModelNumber?.Name,
                TagIds = model.SelectedTags?.Select(x => x.Id).ToArray(),
                ValueProperty = nameof(ApplyAssetTemplateViewModel.SelectedPartNumber),
            };
            viewModel.Load();

            await this.Navigation.PushPopupAsync(
                new PartNumberPopup
                {
                    BindingContext = viewModel
                }
            );
        }
    }
}

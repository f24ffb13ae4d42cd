/*
 * Shows the detail page for an asset or an asset group and drives its interactive parts. Each time
 * the binding context changes, the page loads the RFID services and hooks the scroll handler. It
 * also builds the linked-image view model when the photograph feature is licensed, and rebuilds
 * the location box. The scroll handler shrinks the header and image as the content scrolls. Other
 * handlers take RFID read results, tab changes, QR code generation and group print settings. The
 * page's ViewModel supplies the asset data, and the separate viewModel field is read later by the
 * print settings handler.
 */
using FFImageLoading.Forms;
using PribeVio.TESSALink;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Ignite.Rfid.Services;
using PribeVio.TESSALink.Ignite.Rfid.Services.ManagedAppReader;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Controls.Events;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.Services.AssetImages;
using PribeVio.TESSALink.Services;
using PribeVio.TESSALink.Services.TestChirp;
using PribeVio.TESSALink.ViewModels.Asset;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObleMex.Rfid.AsciiProtocol.Enumerations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using Syncfusion.XForms.ProgressBar;
using PribeVio.TESSALink.Mobile.Models;
using PribeVio.TESSALink.Mobile.Managers;
using Microsoft.Azure.CognitiveServices.Vision.ComputerVision.Models;
using Xamarin.Essentials;
using PribeVio.TESSALink.Ignite.Barcode.ViewModels;
using PribeVio.TESSALink.Ignite.Barcode.Models;
using PribeVio.Ignite.Mobile.Barcode;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetDetailView : BasePage
    {
        bool doNothing = false;
        /// <summary>
        /// Holds the generator built for a single, ungrouped asset in OnGenerateClicked.
        /// </summary>
        AssetGroupQRCodeGenerator assetGroupQRCodeGenerator;
        TagReadOperationPopup writeTagPopup;
        /// <summary>
        /// Completed with Handle(true) in OnAssetRead, after the reader has been stopped and the
        /// tag copied.
        /// </summary>
        TagReadOperationPopup readTagPopup;

        /// <summary>
        /// Assigned only when the asset photograph feature is licensed and enabled; until then it
        /// stays null. It holds a one-item asset list and whether that item is a group or a plain
        /// asset.
        /// </summary>
        private AssetLinkedImageViewModel viewModel;

        public AssetDetailView()
        {
            InitializeComponent();
            // Set after InitializeComponent, because chipIdListView only exists once the XAML has
            // loaded.
            chipIdListView.ItemTemplate = CreateChipIdItemTemplate();
        }

        private TextBox txtLocation;

        /// <summary>
        /// Each row shows the list item itself through the "." binding and adds an X button to
        /// remove it. The row's own BindingContext is the chip id, not the page view model. So the
        /// button's command and visibility bind through root's BindingContext, while the command
        /// parameter is the chip id.
        /// </summary>
        private DataTemplate CreateChipIdItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(2),
                    Spacing = 0
                };

                var chipIdLabel = new Label
                {
                    Style = FindStyle("ChipIdLabel")
                };
                chipIdLabel.SetBinding(Label.TextProperty, ".");
                layout.Children.Add(chipIdLabel);

                var removeButton = new EnhancedButton
                {
                    Style = FindStyle("ChipIdRemoveButton"),
                    Text = "X"
                };
                removeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteChipCommand", source: root));
                removeButton.SetBinding(Button.CommandParameterProperty, ".");
                // The remove button is hidden whenever the view model reports CanUpdateAsset as
                // false.
                removeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanUpdateAsset", source: root));
                layout.Children.Add(removeButton);

                return layout;
            });
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's. It returns null when the
        /// key is missing or the value is not a Style, so the control keeps its default look.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;

            return null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Replaces a null Text with an empty string on every TextBox under root that carries
            // the text-editor user data key.
            foreach (var view in root.FindAllChildrenByTypeAndUserData<TextBox>(TextBox.TextEditorUserDataKey))
            {
                if (view.Text is null)
                    view.Text = string.Empty;
            }
        }
        
        protected async override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            // Awaited before the scroll handler is attached and before the license check runs.
            await LoadRfidServices();

            mainContents.Scrolled += OnMainContentScrolled;

            // When this check fails, viewModel is not set here.
            if (await App.MainViewModel.IsFeatureCodeLicensedAndEnabled(LicenseKeys.AssetPhotographFeature))
            {
                viewModel = new AssetLinkedImageViewModel
                {
                    Assets = new List<AssetBase> { ExtractAssetFromViewModel() },
                    Type = (ExtractAssetFromViewModel() is AssetGroup) ? AssetLinkedImageType.AssetGroup : AssetLinkedImageType.Asset
                };
                // The linked image view model is kept in its own field; the page's BindingContext
                // stays on the asset view model.
            }

            if (txtLocation != null)
                locationLayout.Children.Remove(txtLocation);

            txtLocation = new TextBox
            {
                Keyboard = Keyboard.Text,
                Image = new UriImageSource
                {
                    CacheValidity = TimeSpan.FromDays(500),
                    Uri = new Uri("https://assets.example/images/location.png")
                },
            };
            // The binding path runs through the Asset property and resolves against the page's
            // BindingContext.
            txtLocation.SetBinding(TextField.TextProperty, $"{nameof(ViewModel.Asset)}.{nameof(ViewModel.Asset.LocationLabel)}");
            // Tapping the box's image button opens the group picker in OnAddLocation.
            txtLocation.ImageButtonCommand = new Command(OnAddLocation);

            // Insert at position 0 so the location box comes before the controls already declared
            // in the layout; each run of this method replaces the box from the previous run.
            locationLayout.Children.Insert(0, txtLocation);


            //-- Note: According to Syncfusion support, this code is needed to make sure the tabs expand and shrink
            //-- according to the device width.
            tabView.Dispatcher.BeginInvokeOnMainThread(new Action(() =>
            {
                // Shows four headers at once, each sized to its own content.
                tabView.VisibleHeaderCount = 4;
                tabView.TabWidthMode = TabWidthMode.Item;
            }));
        }

        /// <summary>
        /// Builds a fresh picker view model and popup on each tap. The groups must be loaded before
        /// preselecting, or AssetGroups would have nothing to match. The preselected group is the
        /// first whose Id equals the asset's GroupId, or null when none matches.
        /// </summary>
        private async void OnAddLocation()
        {
            AssetGroupSelectionVM vm = new AssetGroupSelectionVM();
            AssetGroupSelectionPopup popup = new AssetGroupSelectionPopup(vm);

            // Load the available asset groups.
            await vm.LoadDataAsync();

            // Set the current group as the selected asset group.
            vm.SelectedGroup = vm.AssetGroups.Where(x => x.Id == ViewModel.Asset.GroupId).FirstOrDefault();

            // Subscribed before the popup is shown, so a choice made in the popup reaches
            // Asset_Selected.
            vm.AssetSelected += Asset_Selected;
            await App.MainViewModel.DisplayPopup(popup);
        }
        private void Asset_Selected(Guid? arg1, string arg2)
        {
            // Writes the chosen group id and its label into the asset. The location box then shows
            // the new label through its binding.
            ViewModel.Asset.GroupId = arg1;
            ViewModel.Asset.LocationLabel = arg2;
        }

        /// <summary>
        /// Three cases. A scroll at or past the collapsed height pins the header there. A negative
        /// overscroll stretches the header past its expanded height. Otherwise the header and image
        /// shrink. For example, with collapsed 60, expanded 200 and header marker 20, ScrollY 40
        /// gives an image height of (200-(40-20))*scale = 180*scale and a header height of 160.
        /// ScrollY -30 gives a header height of 230.
        /// </summary>
        private void OnMainContentScrolled(object sender, ScrolledEventArgs e)
        {
            var scrollMinHeight = (double)sizeHeader.ContentHeight;
            var scrollMaxHeight = (double)sizeRunner.ContentHeight;
            var viewMinHeight = (double)sizeCollapsed.ContentHeight;
            var viewMaxHeight = (double)sizeExpanded.ContentHeight;

            if (e.ScrollY >= viewMinHeight)
                headerView.HeightRequest = viewMinHeight;
            else if (e.ScrollY < 0)
                headerView.HeightRequest = viewMaxHeight - e.ScrollY;
            else
            {
                // The scale is the image's width divided by its height, so a 400x200 size gives 2.
                // It is 1 when no size is attached.
                double scale = (ToImage.SizeProperty.GetValue(image) is Syncfusion.Drawing.Size size ? size.Width / size.Height : 1);
                if (e.ScrollY > scrollMaxHeight)
                    image.HeightRequest = viewMinHeight * scale;
                else if (e.ScrollY <= scrollMinHeight)
                    image.HeightRequest = viewMaxHeight * scale;
                else
                    image.HeightRequest = (viewMaxHeight - (e.ScrollY - scrollMinHeight)) * scale;

                headerView.HeightRequest = viewMaxHeight - e.ScrollY;
            }
        }

        /// <summary>
        /// Acts only when the sender is an AssetReadTab. The reader is stopped first, then the read
        /// tag replaces the asset's SmartAssetTag. IsAssetNoChanged is cleared before the popup is
        /// completed.
        /// </summary>
        void OnAssetRead(object sender, EventArgs eventArgs)
        {
            if (sender is AssetReadTab readTab)
            {
                // Stop the RFID reader.
                RfidReaderManager.StopOperations();

                ViewModel.Asset.SmartAssetTag = readTab.Asset.SmartAssetTag;
                ViewModel.IsAssetNoChanged = false;

                readTagPopup.Handle(true);
            }
        }

        /// <summary>
        /// A tap on any real tab, meaning an index other than -1, becomes the selected index.
        /// IsSelectedTabActive is set to true even when no new tab was chosen.
        /// </summary>
        void OnMainTabViewTabTapped(object sender, Syncfusion.XForms.TabView.TabTappedEventArgs e)
        {
            // If a new tab has been selected.
            if (e.NewIndex != -1)
            {
                //-- If the tab to be display is the gallery tab and the current product is not null.
                if (e.NewIndex >= 5 && ViewModel?.Id != Guid.Empty)
                {
                    //-- Set the index to the new tab.
                    tabView.SelectedIndex = e.NewIndex;
                }
                else
                {
                    //-- Set the index to the new tab.
                    tabView.SelectedIndex = e.NewIndex;
                }
            }
            IsSelectedTabActive = true;
        }

        void OnTabViewSelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            //-- If the tab has actually changed and there isn't already a drill down detail view open.
            if (e.OldIndex != e.NewIndex && kpiDrillDownTabIndex == -1)
            {
                //-- Set the new tab to the current tab.
                tabView.SelectedIndex = e.NewIndex;
            }
        }

        /// <summary>
        /// Hides the parent StackLayout of the tapped button first. A group loads its member assets
        /// by GroupId and runs the merged generator. A single asset gets its own generator and QR
        /// data.
        /// </summary>
        private async void OnGenerateClicked(object sender, EventArgs e)
        {
            ((StackLayout)((SfButton)sender).Parent).IsVisible = false;
            Asset asset = ExtractAssetFromViewModel();
            AssetGroup assetGroup = asset as AssetGroup;
            List<Asset> assets = new List<Asset>();
            string qrData;

            if (assetGroup != null)
            {
                IList<Asset> dbAssets = (await App.MainViewModel.GetAssets(a => a.GroupId == assetGroup.Id)).ToList();

                AssetGroupMergedQRCodeGenerator generator = new AssetGroupMergedQRCodeGenerator(assetGroup, dbAssets, new AssetGroupViewModel(assetGroup));
                await generator.Generate(true);
            }
            else
            {
                assets.Add(asset);
                // The owner id bytes become lowercase hex with the dashes removed, so "0A-1B-..."
                // becomes "0a1b...". Guid.ToByteArray stores the first three groups little-endian,
                // so this hex is not the Guid's usual string form.
                qrData = $"O={BitConverter.ToString(asset.OwnerId.ToByteArray()).Replace("-", "").ToLower()}&S={asset.StructureNumber}";
                assetGroupQRCodeGenerator = new AssetGroupQRCodeGenerator(new AssetGroupViewModel(assetGroup), assets, $"Asset.{asset.StructureNumber}s.QRCode", qrData, true);
            }
        }

        /// <summary>
        /// Maps the page view model by its runtime type to the matching domain object. Any other
        /// type, or a null ViewModel, gives null.
        /// </summary>
        private Asset ExtractAssetFromViewModel()
        {
            switch (ViewModel)
            {
                case AssetViewModel assetViewModel:
                    return Asset.FromViewModel(assetViewModel);
                case AssetGroupViewModel assetGroupViewModel:
                    return AssetGroup.FromViewModel(assetGroupViewModel);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads the linked-image view model rather than the page's ViewModel, and acts only when
        /// its first asset is an AssetGroup. It then loads that group's assets and shows the print
        /// settings popup from a merged generator.
        /// </summary>
        private async void OnGroupPrintSettingsClicked(object sender, EventArgs e)
        {
            AssetGroup assetGroup = viewModel.Assets.FirstOrDefault() is AssetGroup ? (viewModel.Assets.First() as AssetGroup) : null;
            if (assetGroup != null)
            {
                var assets = (await App.MainViewModel.GetAssets(a => a.GroupId == assetGroup.Id)).ToList();
                var generator = new AssetGroupMergedQRCodeGenerator(assetGroup, assets, new AssetGroupViewModel(assetGroup));
                generator.DisplayAssetGroupPrintSettingsPopup();
            }
        }
    }
}

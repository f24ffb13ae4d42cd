/*
 * Shows a pallet's details on a page bound to the PalletDetailsViewModel passed to its
 * constructor. The page gives the view model a callback that forces the main stack to lay out
 * again, and it reuses the model's GoBackCommand. On every size allocation, the layout switches
 * between horizontal and vertical at a width of 1024, and the list view is redrawn. Handlers
 * navigate home, asking first when the model has unsaved changes, and open the shell flyout. They
 * also keep each row's manufacturer picker in step with its item's ManufacturerId.
 * PalletDetailsViewMessage bundles a work order, pallet, customer logo bytes and user.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Mobile.Components;
using Syncfusion.ListView.XForms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    public partial class PalletDetailsView : ExtendedContentPage
    {
        /// <summary>
        /// Starts horizontal; OnSizeAllocated overwrites it on the first layout pass.
        /// </summary>
        StackOrientation _screenOrientation = StackOrientation.Horizontal;

        public PalletDetailsView(PalletDetailsViewModel viewModel)
        {
            InitializeComponent();
            // Lets the view model request a relayout without holding a reference to the page's
            // controls.
            viewModel.ForceScreenLayout = () => mainStackLayout.ForceLayout();
            BindingContext = viewModel;
            GoBackCommand = viewModel.GoBackCommand;            
        }
        
        public StackOrientation ScreenOrientation
        {
            get
            {
                return _screenOrientation;
            }
            set
            {
                _screenOrientation = value;
                // Raising the change lets XAML bound to ScreenOrientation rearrange its stacks.
                OnPropertyChanged();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Only width is compared. For example, 1024 gives Horizontal and 1023.5 gives
            // Vertical.
            if (width >= 1024d)
            {
                ScreenOrientation = StackOrientation.Horizontal;
            }
            else           
            {
                ScreenOrientation = StackOrientation.Vertical;                
            }
            // The list is refreshed after every size allocation, even when the orientation did not
            // change.
            listView.RefreshView();
        }

        async void NavigateHome(object sender, EventArgs e)
        {
            // Nothing happens unless the main page is a Shell and the binding context is a
            // PalletDetailsViewModel.
            if (Application.Current.MainPage is Shell shell)
            {
                if (BindingContext is PalletDetailsViewModel viewModel)
                {
                    if (viewModel.Model.GetIsDirty())
                    {
                        // Answering no keeps the user on the page with the changes intact.
                        if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                        {                            
                            // Passing false pops without animation.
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

        /// <summary>
        /// A row's picker shows the manufacturer its item already has.
        /// </summary>
        void ManufacturerPickerBound(object sender, EventArgs e)
        {
            if (sender is Picker picker && picker.BindingContext is PalletItemRow row && BindingContext is PalletDetailsViewModel viewModel)
            {
                // Matches by Id after casting each entry to DomainEntity. With no match,
                // FirstOrDefault yields null and the picker shows no selection.
                picker.SelectedItem = viewModel.Manufacturers.FirstOrDefault(n => ((DomainEntity)n).Id == row.Item.ManufacturerId);
            }
        }

        /// <summary>
        /// The picked manufacturer becomes the row's item manufacturer.
        /// </summary>
        void ManufacturerSelected(object sender, EventArgs e)
        {
            // A selection that is not a DomainEntity, such as null after clearing, leaves
            // ManufacturerId unchanged.
            if (sender is Picker picker && picker.BindingContext is PalletItemRow row && picker.SelectedItem is DomainEntity manufacturer)
            {
                row.Item.ManufacturerId = manufacturer.Id;
            }
        }

        void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }

    public class PalletDetailsViewMessage
    {
        public PalletDetailsViewMessage(WorkOrder workOrder, Pallet pallet, byte[] customerLogo, User user)
        {
            WorkOrder = workOrder;
            Pallet = pallet;
            CustomerLogo = customerLogo;
            User = user;
        }

        public byte[] CustomerLogo { get; set; }
        public Pallet Pallet { get; set; }        
        public User User { get; set; }
        public WorkOrder WorkOrder { get; set; }        
    }
}

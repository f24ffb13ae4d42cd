/*
 * Drives the pallet screen of a frac-log work order. Load takes the work order, logo and user from
 * a PalletDetailsViewMessage, fetches all manufacturers and the stored pallet, and wraps each
 * pallet item in a PalletItemRow. Items and Model.Items are kept in step: adding or removing a row
 * rebuilds the model's array and marks the pallet dirty, and Save copies the rows back into it
 * before the update. The dirty flag decides whether going back asks to discard changes, and
 * IsReadOnly blocks every editing command.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using User = PribeVio.TESSALink.Model.Users.User;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    /// <summary>
    /// One pallet of a frac-log work order: its items, each worked through the four stages of
    /// PalletItemRow (visual inspection, wall thickness, assemble/disassemble, magnetic
    /// particle). Items are added here, Save stores the pallet, Complete closes it.
    /// </summary>
    public class PalletDetailsViewModel : DomainObject, IViewModel
    {
        private readonly ICurrentUser _currentUser;
        private readonly IManufacturerDomainService _manufacturerDomainService;
        private readonly INetworkService _networkService;
        private readonly IPalletDomainService _palletDomainService;

        private byte[] _customerLogo;
        private ObservableCollection<PalletItemRow> _items = new ObservableCollection<PalletItemRow>();
        /// <summary>
        /// Starts as an empty array rather than null, so bindings have a list before Load fills it.
        /// </summary>
        private IManufacturer[] _manufacturers = new IManufacturer[0];
        private Pallet _model;
        private User _user;
        private WorkOrder _workOrder;

        public PalletDetailsViewModel(ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, INetworkService networkService)
        {
            _currentUser = currentUser;
            _networkService = networkService;
            _palletDomainService = domainServiceProxy.GetServiceProxy<IPalletDomainService>(currentSessionService.GetUseConnectedServices());
            _manufacturerDomainService = domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(currentSessionService.GetUseConnectedServices());

            AddItemCommand = new RelayCommandAsync(OnAddItem);
            CompleteCommand = new RelayCommandAsync(OnComplete);
            GoBackCommand = new RelayCommandAsync(OnGoBack);
            RemoveItemCommand = new RelayCommand<PalletItemRow>(OnRemoveItem);
            SaveCommand = new RelayCommandAsync(OnSave);
            SpeedCheckCommand = new RelayCommandAsync(OnSpeedCheck);
        }

        public ICommand AddItemCommand { get; set; }

        /// <summary>
        /// Ready-made comments offered on each pass/fail stage.
        /// </summary>
        public ObservableCollection<string> CommentsList { get; } = new ObservableCollection<string>
        {
            "Good condition", "Corrosion", "Pitting", "Cracks", "Damaged threads", "Worn seals"
        };

        public ICommand CompleteCommand { get; set; }

        public byte[] CustomerLogo
        {
            get => _customerLogo;
            set => SetProperty(ref _customerLogo, value);
        }

        /// <summary>
        /// Set by the view: re-measures the page after rows change size.
        /// </summary>
        public Action ForceScreenLayout { get; set; }

        public ICommand GoBackCommand { get; set; }

        /// <summary>
        /// A completed pallet, or a pallet of another user for a non-supervisor, is read-only.
        /// </summary>
        public bool IsReadOnly => Model == null
            || Model.Status == PalletStatusType.Completed
            || (!_currentUser.HasScope("admin-frac-log") && Model.User?.Id != User?.Id);

        /// <summary>
        /// Every row's item must report its required fields filled; a pallet with no items passes,
        /// because All is true on an empty list.
        /// </summary>
        public bool IsValid => Model != null && Items.All(n => n.Item.IsRequiredFieldsFilled);

        public ObservableCollection<PalletItemRow> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// The manufacturers an item's manufacturer is picked from.
        /// </summary>
        public IManufacturer[] Manufacturers
        {
            get => _manufacturers;
            set => SetProperty(ref _manufacturers, value);
        }

        public Pallet Model
        {
            get => _model;
            set
            {
                SetProperty(ref _model, value);
                // IsReadOnly is computed from Model, so bindings are told that it changed whenever
                // Model is replaced, for example after Save.
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public ICommand RemoveItemCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public ICommand SpeedCheckCommand { get; set; }

        public User User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        public WorkOrder WorkOrder
        {
            get => _workOrder;
            set => SetProperty(ref _workOrder, value);
        }

        public async Task Load(params object[] values)
        {
            // Only a single PalletDetailsViewMessage is accepted; anything else leaves the screen
            // unchanged.
            if (values == null || values.Length != 1 || !(values[0] is PalletDetailsViewMessage message))
            {
                return;
            }

            WorkOrder = message.WorkOrder;
            CustomerLogo = message.CustomerLogo;
            User = message.User;
            Manufacturers = await _manufacturerDomainService.GetAll();
            // The stored copy is read again so edits made by others since the list was loaded
            // are not overwritten.
            Model = (await _palletDomainService.GetById(message.Pallet.TenantId, message.Pallet.Id) as Pallet) ?? message.Pallet;
            // A pallet without items gives an empty row list.
            Items = new ObservableCollection<PalletItemRow>((Model.Items ?? new PalletItem[0]).Select(n => new PalletItemRow(n)));
            // Cleared after loading so the pallet just read does not count as changed and going
            // back asks nothing.
            Model.SetIsDirty(false);
        }

        private async Task OnAddItem()
        {
            // Example: an open pallet owned by one user is read-only for another user who lacks
            // admin-frac-log, so for that user the add does nothing.
            if (IsReadOnly)
            {
                return;
            }

            // The stages the pallet's level calls for (as PalletDomainService fills them): wall thickness always,
            // assemble/disassemble from level 2, magnetic particle from level 3; six UT readings per wall thickness.
            var item = new PalletItem { Level = Model.Level, WallThicknessForm = new WallThicknessForm { UTValues = new double?[6] },
                AssembleDisassembleForm = Model.Level >= 2 ? new AssembleDisassembleForm() : null,
                MagneticParticleForm = Model.Level >= 3 ? new MagneticParticleForm() : null };
            // The model's array is rebuilt with the new item at the end, so it holds the same item
            // objects in the same order as Items.
            Model.Items = (Model.Items ?? new PalletItem[0]).Concat(new[] { item }).ToArray();
            // The new row opens on its first stage, visual inspection.
            var row = new PalletItemRow(item) { IsFillingVisualInspection = true };
            Items.Add(row);
            Model.SetIsDirty(true);
            // A new row changes the page's height, so the view is asked to measure again.
            ForceScreenLayout?.Invoke();
        }

        /// <summary>
        /// Closes the pallet once every item has its serial number and manufacturer.
        /// </summary>
        private async Task OnComplete()
        {
            if (IsReadOnly)
            {
                return;
            }

            if (!IsValid)
            {
                await App.AlertService.ShowMessage("Warning", "Every item needs a serial number and a manufacturer before the pallet is completed.");
                return;
            }

            // The question comes only after validation passes, so the user is never asked to
            // confirm a pallet that cannot be completed.
            if (!await App.AlertService.ShowYesNoQuestion("Complete this pallet? It cannot be edited afterwards."))
            {
                return;
            }

            // Status and the completion time (UTC) are set on the model before Save so that they
            // are sent with the update.
            Model.Status = PalletStatusType.Completed;
            Model.CompletedDate = DateTime.UtcNow;
            // true makes Save return to the work order details view after storing.
            await Save(true);
        }

        private async Task OnGoBack()
        {
            // Only a changed pallet raises the discard question; answering no keeps the screen
            // open.
            if (Model != null && Model.GetIsDirty())
            {
                if (!await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                {
                    return;
                }
            }

            await App.BackgroundProcessingService.GoBack();
        }

        private void OnRemoveItem(PalletItemRow row)
        {
            if (IsReadOnly || row == null)
            {
                return;
            }

            Items.Remove(row);
            // The model's array is rebuilt from the remaining rows, so both keep the same items in
            // the same order.
            Model.Items = Items.Select(n => n.Item).ToArray();
            Model.SetIsDirty(true);
            ForceScreenLayout?.Invoke();
        }

        private async Task OnSave()
        {
            if (IsReadOnly)
            {
                return;
            }

            await Save(false);
        }

        private async Task OnSpeedCheck()
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                // Shows the measured speed in Mbps with the service's quality label; unlike the
                // editing commands, this also runs on read-only pallets.
                var speed = await _networkService.CheckConnectionSpeed();
                var connectionQuality = _networkService.GetConnectionQuality(speed);
                await App.AlertService.ShowMessage("Speed Test", $"~ {speed} Mbps - {connectionQuality}");
            }, false);
        }

        private async Task Save(bool goBack)
        {
            // The rows hold the current item list, so they are copied into the model before it is
            // sent.
            Model.Items = Items.Select(n => n.Item).ToArray();

            await App.BackgroundProcessingService.Run(async () =>
            {
                // The pallet the service returns replaces Model, which also refreshes IsReadOnly;
                // when nothing comes back the local model is kept.
                var saved = await _palletDomainService.Update(Model.TenantId, Model.Id, Model) as Pallet;
                if (saved != null)
                {
                    Model = saved;
                }

                // The pallet then counts as unchanged, so going back no longer asks to discard.
                Model.SetIsDirty(false);
            }, async () =>
            {
                // The details view is marked on every save so it reloads when it next appears.
                App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<WorkOrderDetailsView>();
                if (goBack)
                {
                    // The loading view is still on top here, so a plain GoBack would only close it.
                    await App.BackgroundProcessingService.GoBack<WorkOrderDetailsView>();
                }
            });
        }
    }
}

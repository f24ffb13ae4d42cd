/*
 * Backs the frac-log work order form, for both creating and editing. Load receives a
 * CreateWorkOrderViewMessage and fills the customer list. When the message carries a work order,
 * Load also copies that order's values into the bindable properties. Choosing a customer clears
 * the location and reloads that customer's locations. Save checks the admin-frac-log scope and the
 * required fields, rejects a number that another work order already uses, and then creates or
 * updates through the work order domain service. After a create it opens the new order's details;
 * after an edit it copies the result into the passed order and goes back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    /// <summary>
    /// Opens the work order screen for a new work order (from the supervisor screen) or for an
    /// existing one (edit from the work order details).
    /// </summary>
    public class CreateWorkOrderViewMessage
    {
        /// <summary>
        /// A null workOrder means a new order is being created; the logo is handed on to the
        /// details view that opens after the first save.
        /// </summary>
        public CreateWorkOrderViewMessage(byte[] customerLogo, WorkOrder workOrder = null)
        {
            CustomerLogo = customerLogo;
            WorkOrder = workOrder;
        }

        public byte[] CustomerLogo { get; set; }

        public WorkOrder WorkOrder { get; set; }
    }

    /// <summary>
    /// Creates or edits a frac-log work order: number, customer, location, service level and the
    /// UT scanner used. Needs the admin-frac-log scope.
    /// </summary>
    public class CreateWorkOrderViewModel : DomainObject, IViewModel
    {
        private readonly ICurrentUser _currentUser;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IWorkOrderDomainService _workOrderDomainService;

        private IdNameValueObject _customer;
        private byte[] _customerLogo;
        private ObservableCollection<IdNameValueObject> _customers = new ObservableCollection<IdNameValueObject>();
        private bool _isEditing;
        /// <summary>
        /// Starts at 1, the lowest entry of Levels, so a new form already meets the level part of
        /// IsValid.
        /// </summary>
        private int _level = 1;
        private IdNameValueObject _location;
        private ObservableCollection<IdNameValueObject> _locations = new ObservableCollection<IdNameValueObject>();
        private string _number;
        /// <summary>
        /// New work orders default to today's local date at midnight.
        /// </summary>
        private DateTime? _startedOn = DateTime.Today;
        private DateTime? _utCalibrationDate;
        private string _utScannerSerial;
        private string _workOrderBandColor;
        /// <summary>
        /// The order being edited, or null when creating; OnSave uses it to choose between create
        /// and update and to let an order keep its own number.
        /// </summary>
        private WorkOrder _workOrder;

        public CreateWorkOrderViewModel(ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _currentUser = currentUser;
            // All three services take the same connected-services choice from the session.
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(currentSessionService.GetUseConnectedServices());
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(currentSessionService.GetUseConnectedServices());
            _workOrderDomainService = domainServiceProxy.GetServiceProxy<IWorkOrderDomainService>(currentSessionService.GetUseConnectedServices());

            // Cancel and back both just leave the screen; nothing is saved and there is no
            // unsaved-changes prompt.
            CancelCommand = new RelayCommandAsync(OnCancel);
            GoBackCommand = new RelayCommandAsync(OnCancel);
            LoadCustomersCommand = new AsyncCommand(OnLoadCustomers);
            LoadLocationsCommand = new AsyncCommand(OnLoadLocations);
            SaveCommand = new RelayCommandAsync(OnSave);
        }

        public ICommand CancelCommand { get; set; }

        public IdNameValueObject Customer
        {
            get => _customer;
            set
            {
                SetProperty(ref _customer, value);
                // Locations belong to the customer, so a new customer clears the location.
                Location = null;
                // The location load is started without being awaited, so the setter returns before
                // Locations is replaced; Load writes _customer directly to stay off this path.
                Task.Run(OnLoadLocations);
            }
        }

        public byte[] CustomerLogo
        {
            get => _customerLogo;
            set => SetProperty(ref _customerLogo, value);
        }

        public ObservableCollection<IdNameValueObject> Customers
        {
            get => _customers;
            set => SetProperty(ref _customers, value);
        }

        public ICommand GoBackCommand { get; set; }

        public bool IsEditing
        {
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }

        /// <summary>
        /// Example: Number "  " fails the whitespace check; "WO-7" with a customer id, a location
        /// id and Level 2 passes, while Level 0 or 4 fails.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Number) && Customer?.Id != null && Location?.Id != null && Level >= 1 && Level <= 3;

        public int Level
        {
            get => _level;
            set => SetProperty(ref _level, value);
        }

        public int[] Levels { get; } = new[] { 1, 2, 3 };

        public IAsyncCommand LoadCustomersCommand { get; set; }

        public IAsyncCommand LoadLocationsCommand { get; set; }

        public IdNameValueObject Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }

        public ObservableCollection<IdNameValueObject> Locations
        {
            get => _locations;
            set => SetProperty(ref _locations, value);
        }

        public string Number
        {
            get => _number;
            set => SetProperty(ref _number, value);
        }

        public ICommand SaveCommand { get; set; }

        public DateTime? StartedOn
        {
            get => _startedOn;
            set => SetProperty(ref _startedOn, value);
        }

        public DateTime? UTCalibrationDate
        {
            get => _utCalibrationDate;
            set => SetProperty(ref _utCalibrationDate, value);
        }

        public string UTScannerSerial
        {
            get => _utScannerSerial;
            set => SetProperty(ref _utScannerSerial, value);
        }

        public string WorkOrderBandColor
        {
            get => _workOrderBandColor;
            set => SetProperty(ref _workOrderBandColor, value);
        }

        public async Task Load(params object[] values)
        {
            // Any call other than one with exactly one CreateWorkOrderViewMessage leaves the form
            // untouched.
            if (values == null || values.Length != 1 || !(values[0] is CreateWorkOrderViewMessage message))
            {
                return;
            }

            CustomerLogo = message.CustomerLogo;
            // Customers must be loaded first so that the edited order's customer can be matched to
            // an entry of that list.
            await OnLoadCustomers();

            _workOrder = message.WorkOrder;
            IsEditing = _workOrder != null;

            if (_workOrder != null)
            {
                Number = _workOrder.Number;
                // The backing field is set instead of Customer, so Location is not cleared and no
                // unawaited load starts; the change is announced on the next line. If the customer
                // is not in the list, the order's own Customer object is used.
                _customer = Customers.FirstOrDefault(n => n.Id == _workOrder.CustomerId) ?? _workOrder.Customer;
                OnPropertyChanged(nameof(Customer));
                // Awaited so that Locations holds this customer's locations before the matching
                // location is picked below.
                await OnLoadLocations();
                Location = Locations.FirstOrDefault(n => n.Id == _workOrder.LocationId) ?? _workOrder.Location;
                Level = _workOrder.Level;
                UTScannerSerial = _workOrder.UTScannerSerial;
                UTCalibrationDate = _workOrder.UTCalibrationDate;
                StartedOn = _workOrder.StartedOn;
                WorkOrderBandColor = _workOrder.WorkOrderBandColor;
            }
        }

        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        private async Task OnLoadCustomers()
        {
            // Customers of the current tenant are fetched with fresh search criteria, and each
            // becomes an id paired with its corporate contact's name. A null or empty result keeps
            // the current list.
            ITenantProjection[] items = await _tenantDomainService.ProjectCustomers(_currentUser.TenantId, SearchCriteria<TenantProjection>.CreateNew(), true, false);
            if (items != null && items.Any())
            {
                Customers = new ObservableCollection<IdNameValueObject>(items.Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)));
            }
        }

        private async Task OnLoadLocations()
        {
            // With no customer chosen the list is emptied, so locations of a previous customer are
            // not offered.
            if (string.IsNullOrEmpty(Customer?.Id))
            {
                Locations = new ObservableCollection<IdNameValueObject>();
                return;
            }

            var locations = await _locationDomainService.Search(Customer.Id, SearchCriteria<Location>.CreateNew(), false);
            // A null result counts as no locations; the cast to Location is how each id is read.
            Locations = new ObservableCollection<IdNameValueObject>((locations ?? new ILocation[0]).Select(n => IdNameValueObject.CreateNew(((Location)n).Id, n.Name)));
        }

        private async Task OnSave()
        {
            // The permission check runs first, so a user without admin-frac-log only ever sees the
            // permission warning.
            if (!_currentUser.HasScope("admin-frac-log"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            if (!IsValid)
            {
                await App.AlertService.ShowMessage("Warning", "Work order number, customer, location and a level from 1 to 3 are required.");
                return;
            }

            WorkOrder saved = null;

            await App.BackgroundProcessingService.Run(async () =>
            {
                // The number is trimmed both for this lookup and for the saved order, so " WO-7 "
                // and "WO-7" are the same number. A match is a conflict only when it is a
                // different order: editing WO-7 and keeping that number finds the order itself and
                // goes on.
                var existing = await _workOrderDomainService.GetByNumber(_currentUser.TenantId, Number.Trim());
                if (existing != null && ((WorkOrder)existing).Id != _workOrder?.Id)
                {
                    await App.AlertService.ShowMessage("Warning", "A work order with this number already exists.");
                    // Returning here leaves saved null, so the follow-up step does nothing and the
                    // form stays open.
                    return;
                }

                // A fresh WorkOrder is built from the form in both cases; on an edit it goes to
                // Update with the edited order's tenant and id.
                var workOrder = WorkOrder.CreateNew(_currentUser.TenantId, Customer.Id, Location.Id, Number.Trim(), Level, UTScannerSerial, UTCalibrationDate, StartedOn, WorkOrderBandColor);

                saved = _workOrder == null
                    ? (WorkOrder)await _workOrderDomainService.CreateNew(_currentUser.TenantId, workOrder)
                    : (WorkOrder)await _workOrderDomainService.Update(_workOrder.TenantId, _workOrder.Id, workOrder);
            }, async () =>
            {
                // saved is still null when the number was taken or the service returned nothing,
                // and then the screen stays where it is.
                if (saved == null)
                {
                    return;
                }

                if (_workOrder == null)
                {
                    await App.BackgroundProcessingService.Navigate<WorkOrderDetailsView>(new WorkOrderDetailsViewMessage(saved, CustomerLogo));
                }
                else
                {
                    // The edited order object is updated in place so holders of that object see
                    // the new values, and the details view is marked to reload when it next
                    // appears.
                    _workOrder.Update(saved);
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<WorkOrderDetailsView>();
                    await App.BackgroundProcessingService.GoBack();
                }
            });
        }
    }
}

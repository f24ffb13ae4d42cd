/*
 * Shows the assets attached to one hose string with per-asset cycle and total timings, and lets
 * the user start or stop the hose string's operation or disconnect an asset. Load takes the hose
 * string from its first argument. Start, Stop and Disconnect each call the domain service inside
 * the background processing service, replace HoseString with the returned object and rebuild
 * AssetList from its assets. A one-second device timer started in the constructor refreshes the
 * operation time and the timings of expanded items while the status is Started. The view must
 * assign RefreshListViewCommand before item actions or disconnects run, since it is invoked
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class HoseSTSTimerConnectionViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        /// <summary>
        /// Resolved once in the constructor with the session's GetUseConnectedServices value, and
        /// used for every start, stop and disconnect request.
        /// </summary>
        private readonly IHoseSTSTimerDomainService _hoseStringDomainService;

        private ObservableCollection<HoseSTSTimerConnectionItem> _assetList;
        
        private bool _canStart;
        
        private string _hoseOperationTime;
        
        private IHoseString _hoseString;

        public HoseSTSTimerConnectionViewModel(
            IBackgroundProcessingService backgroundProcessingService,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService =
                backgroundProcessingService ?? throw new ArgumentNullException(nameof(backgroundProcessingService));
            _hoseStringDomainService =
                domainServiceProxy.GetServiceProxy<IHoseSTSTimerDomainService>(
                    currentSessionService.GetUseConnectedServices());
            StartCommand = new RelayCommandAsync(OnStart);
            StopCommand = new RelayCommandAsync(OnStop);
            DisconnectCommand = new RelayCommand<HoseSTSTimerConnectionItem>(OnDisconnect);
            ShowItemActionsCommand = new RelayCommand<HoseSTSTimerConnectionItem>(OnShowItemActions);
            
            // The callback always returns true, so the timer repeats every second for as long as
            // it runs. It reads HoseString and AssetList at each tick, so it picks up whatever
            // Load or the commands last assigned.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Reads HoseString on every tick; a tick before Load has set it does nothing.
                if (this.HoseString?.CurrentOperationStatus == HoseStringOperationStatus.Started)
                {
                    this.HoseOperationTime = HoseString.OperationCurrentTime;
                    if (this.AssetList!=null)
                    {
                        // UpdateExpandedHoseSTSTimerItem skips collapsed items. Checking Any first
                        // avoids walking the list when nothing is expanded, and only expanded rows
                        // are recomputed against the current UTC time.
                        if (this.AssetList.Any(x => x.IsExpanded))
                        {
                            this.AssetList.ForEach( x=> UpdateExpandedHoseSTSTimerItem(x));
                        }
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Load, OnStart, OnStop and OnDisconnect always assign a new collection instead of
        /// changing this one, so SetProperty reports the list itself as changed.
        /// </summary>
        public ObservableCollection<HoseSTSTimerConnectionItem> AssetList
        {
            get => _assetList;
            set => SetProperty(ref _assetList, value);
        }

        /// <summary>
        /// True only when the hose string's status is Stopped. It is recomputed by Load, OnStart
        /// and OnStop, but OnDisconnect leaves it unchanged.
        /// </summary>
        public bool CanStart
        {
            get => _canStart;
            set => SetProperty(ref _canStart, value);
        }

        public ICommand DisconnectCommand { get; set; }

        public string HoseOperationTime
        {
            get => _hoseOperationTime;
            set => SetProperty(ref _hoseOperationTime, value);
        }

        public IHoseString HoseString
        {
            get => _hoseString;
            set => SetProperty(ref _hoseString, value);
        }

        public bool IsValid { get; set; }

        /// <summary>
        /// Supplied by the view. It is called after an item is expanded or collapsed, and after a
        /// disconnect that leaves at least one asset.
        /// </summary>
        public Action RefreshListViewCommand { get; set; }

        public ICommand ShowItemActionsCommand { get; set; }

        public ICommand StartCommand { get; set; }

        public ICommand StopCommand { get; set; }

        /// <summary>
        /// Only a concrete HoseString in the first argument is accepted. Null, empty or other
        /// arguments leave every property unchanged. The body has no await, so it finishes
        /// synchronously.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                if (values[0] is HoseString hose)
                {
                    HoseString = hose;
                    CanStart = HoseString.CurrentOperationStatus == HoseStringOperationStatus.Stopped;
                    HoseOperationTime = HoseString.OperationCurrentTime;
                    IAsset[] assets = hose.Assets;
                    AssetList = new ObservableCollection<HoseSTSTimerConnectionItem>(
                        GenerateSTSTimerConnectionItems(assets));
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before doing anything. The first delegate removes the asset and
        /// rebuilds the state. The second delegate then refreshes the list, or navigates to the
        /// search view when no assets remain.
        /// </summary>
        public async void OnDisconnect(HoseSTSTimerConnectionItem item)
        {
            var shouldRemove =
                await App.AlertService.ShowYesNoQuestion("Are you sure you want to disconnect this hose?");
            if (shouldRemove)
            {
                await _backgroundProcessingService.Run(async () =>
                {
                    // The cast is needed to read TenantId and Id. An item whose asset is another
                    // IAsset type throws InvalidCastException here.
                    var asset = (Asset) item.Asset;
                    var updatedHoseString =
                        await _hoseStringDomainService.RemoveAssetsFromHoseString(asset.TenantId,
                            ((DomainEntity) HoseString).Id, new[] {asset.Id});

                    // Clearing the property first means the next assignment always differs from
                    // the stored value, so bindings see a change even if the service returns an
                    // equal object.
                    HoseString = null;
                    HoseString = updatedHoseString;

                    // A null or empty asset array gives an empty list. That empty list is what
                    // makes the second delegate navigate away.
                    if (updatedHoseString.Assets == null || !updatedHoseString.Assets.Any())
                    {
                        AssetList = new ObservableCollection<HoseSTSTimerConnectionItem>();
                    }
                    else
                    {
                        var assets = updatedHoseString.Assets;
                        AssetList = new ObservableCollection<HoseSTSTimerConnectionItem>(
                            GenerateSTSTimerConnectionItems(assets));
                    }
                }, async () =>
                {
                    if (AssetList.Any())
                    {
                        RefreshListViewCommand();
                    }
                    else
                    {
                        await _backgroundProcessingService.Navigate<HoseSTSTimerSearchView>();
                    }
                });
            }
        }

        public async Task OnStart()
        {
            await _backgroundProcessingService.Run(async () =>
            {
                // HoseString is cast to the concrete type for TenantId and to DomainEntity for Id.
                var updatedHoseString = await _hoseStringDomainService.Start(((HoseString) HoseString).TenantId,
                    ((DomainEntity) HoseString).Id);
                HoseString = null;
                HoseString = updatedHoseString;
                CanStart = HoseString.CurrentOperationStatus == HoseStringOperationStatus.Stopped;
                // HoseOperationTime is not set here. Once the returned status is Started, the
                // one-second timer keeps it current.
                var assets = updatedHoseString.Assets;
                AssetList = new ObservableCollection<HoseSTSTimerConnectionItem>(
                    GenerateSTSTimerConnectionItems(assets));
            }, useLoadingView: false);
        }

        public async Task OnStop()
        {
            await _backgroundProcessingService.Run(async () =>
            {
                var updatedHoseString = await _hoseStringDomainService.Stop(((HoseString) HoseString).TenantId,
                    ((DomainEntity) HoseString).Id);
                HoseString = null;
                HoseString = updatedHoseString;
                CanStart = HoseString.CurrentOperationStatus == HoseStringOperationStatus.Stopped;
                // After a stop the timer no longer updates the time, so the final value is copied
                // here.
                HoseOperationTime = HoseString.OperationCurrentTime;
                var assets = updatedHoseString.Assets;
                AssetList = new ObservableCollection<HoseSTSTimerConnectionItem>(
                    GenerateSTSTimerConnectionItems(assets));
            }, useLoadingView: false);
        }

        /// <summary>
        /// Cycle time applies only to Active assets. It runs from the newest status-log entry, or
        /// from CreatedDate when the log is empty, up to now. Total time adds every
        /// Active-to-non-Active span in the log plus the current cycle. Example: log Active 10:00,
        /// Inactive 12:00, Active 13:00; asset Active; now 13:30. Cycle is 30 min and total is 2 h
        /// + 30 min, giving TotalHours "02" and TotalMinutes "30".
        /// </summary>
        private HoseSTSTimerConnectionItem GenerateSTSTimerConnectionItem(Asset asset)
        {
            HoseSTSTimerConnectionItem hoseSTSTimerConnectionItem = new HoseSTSTimerConnectionItem();
            hoseSTSTimerConnectionItem.Asset = asset;
            
            var difference = TimeSpan.FromSeconds(0);
            
            if (asset.CurrentStatus == AssetStatusType.Active)
            {
                // This takes the date of the newest log entry, whatever its status.
                DateTime? outOfService = asset.StatusLog?.OrderByDescending(x => x.Date)
                    .FirstOrDefault()?.Date;
                var date = (outOfService != null) ? outOfService : asset.CreatedDate;
                if (date != null)
                {
                    // Each part is padded to two digits. Days is not capped, so 123 days stays
                    // "123".
                    difference = DateTime.UtcNow - date.Value;
                    hoseSTSTimerConnectionItem.CycleDays =
                        difference.Days.ToString().PadLeft(2, '0');
                    hoseSTSTimerConnectionItem.CycleHours =
                        difference.Hours.ToString().PadLeft(2, '0');
                    hoseSTSTimerConnectionItem.CycleMinutes =
                        difference.Minutes.ToString().PadLeft(2, '0');
                    hoseSTSTimerConnectionItem.CycleSeconds =
                        difference.Seconds.ToString().PadLeft(2, '0');
                }
                else
                {
                    hoseSTSTimerConnectionItem.CycleDays = "-";
                    hoseSTSTimerConnectionItem.CycleHours = "-";
                    hoseSTSTimerConnectionItem.CycleMinutes = "-";
                    hoseSTSTimerConnectionItem.CycleSeconds = "-";    
                }
            } 
            else
            {
                // For an asset that is not Active, difference stays zero, so nothing from the
                // current cycle is added to the total below.
                hoseSTSTimerConnectionItem.CycleDays = "-";
                hoseSTSTimerConnectionItem.CycleHours = "-";
                hoseSTSTimerConnectionItem.CycleMinutes = "-";
                hoseSTSTimerConnectionItem.CycleSeconds = "-";
            }

            if (asset.StatusLog !=null && asset.StatusLog.Any())
            {
                DateTime? lastDate = null;
                TimeSpan auxTotalTimeOutOfService = TimeSpan.FromSeconds(0); 
                foreach (var status in asset.StatusLog.OrderBy(x => x.Date))
                {
                    // A span opens only at an Active entry while none is open. Repeated Active
                    // entries keep the earliest start, and consecutive non-Active entries add
                    // nothing.
                    if (lastDate == null && status.Status == AssetStatusType.Active)
                    {
                        lastDate = status.Date;
                    }
                   
                    if (lastDate != null && status.Status != AssetStatusType.Active)
                    {
                        auxTotalTimeOutOfService += (status.Date - lastDate).Value;
                        lastDate = null;
                    }
                }

                // A span still open at the end of the log is not measured from its own start.
                // Instead, the current cycle is added, which runs from the newest entry.
                if (asset.CurrentStatus==AssetStatusType.Active)
                {
                    auxTotalTimeOutOfService += difference;
                }

                hoseSTSTimerConnectionItem.TotalDays =
                    auxTotalTimeOutOfService.Days.ToString().PadLeft(2, '0');
                hoseSTSTimerConnectionItem.TotalHours =
                    auxTotalTimeOutOfService.Hours.ToString().PadLeft(2, '0');
                hoseSTSTimerConnectionItem.TotalMinutes =
                    auxTotalTimeOutOfService.Minutes.ToString().PadLeft(2, '0');
                hoseSTSTimerConnectionItem.TotalSeconds =
                    auxTotalTimeOutOfService.Seconds.ToString().PadLeft(2, '0');
            }
            else
            {
                // With no log, the totals copy the cycle strings. That gives "-" when the asset is
                // not Active, or the time since CreatedDate when it is.
                hoseSTSTimerConnectionItem.TotalDays = hoseSTSTimerConnectionItem.CycleDays;
                hoseSTSTimerConnectionItem.TotalHours = hoseSTSTimerConnectionItem.CycleHours;
                hoseSTSTimerConnectionItem.TotalMinutes = hoseSTSTimerConnectionItem.CycleMinutes;
                hoseSTSTimerConnectionItem.TotalSeconds = hoseSTSTimerConnectionItem.CycleSeconds;
            }

            return hoseSTSTimerConnectionItem;
        }
        
        /// <summary>
        /// Keeps the order of the input array. Each asset must be a concrete Asset, and a null
        /// array throws in the foreach.
        /// </summary>
        private HoseSTSTimerConnectionItem[] GenerateSTSTimerConnectionItems(IAsset[] assets)
        {
            List<HoseSTSTimerConnectionItem> items = new List<HoseSTSTimerConnectionItem>();
            foreach (var asset in assets)
            {
                var auxAsset = (Asset) asset;
                
                HoseSTSTimerConnectionItem item = GenerateSTSTimerConnectionItem(auxAsset);
                items.Add(item);
            }

            return items.ToArray();
        }

        /// <summary>
        /// Recomputing right away lets a newly expanded row show current numbers without waiting
        /// for the next tick. Collapsing leaves the values as they were.
        /// </summary>
        private void OnShowItemActions(HoseSTSTimerConnectionItem item)
        {
            item.IsExpanded = !item.IsExpanded;
            UpdateExpandedHoseSTSTimerItem(item);
            RefreshListViewCommand();
        }

        /// <summary>
        /// Copies fresh values into the existing item instead of replacing it in AssetList.
        /// Collapsed items are left unchanged.
        /// </summary>
        private void UpdateExpandedHoseSTSTimerItem(HoseSTSTimerConnectionItem item)
        {
            if (item.IsExpanded)
            {
                HoseSTSTimerConnectionItem newInfo = GenerateSTSTimerConnectionItem((Asset) item.Asset);

                item.CycleDays = newInfo.CycleDays;
                item.CycleHours = newInfo.CycleHours;
                item.CycleMinutes = newInfo.CycleMinutes;
                item.CycleSeconds = newInfo.CycleSeconds;
                
                item.TotalDays = newInfo.TotalDays;
                item.TotalHours = newInfo.TotalHours;
                item.TotalMinutes = newInfo.TotalMinutes;
                item.TotalSeconds = newInfo.TotalSeconds;
            }
        }
    }
}

/*
 * Wraps a Bluetooth RFID and barcode device as an ITagReader. ListAvailableReaders filters the
 * devices found by the connection manager. Connect builds the barcode and inventory commands,
 * attaches their responders to an ASCII commander and binds it to the manager's transport.
 * Configure pushes the output power to the device. Results leave through the commands' events: a
 * barcode either completes a pending ReadBarcode task or is raised app-wide, and EPCs are buffered
 * until the last one of a batch arrives, then raised together on the main thread. Connect must run
 * before Configure, ReadBarcode or ReadTag, since those use commands that Connect creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile;
using PribeVio.TESSALink.ViewModels;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Commands;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Parameters;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Readers
{
    /// <summary>
    /// Bluetooth RFID and barcode reader driven through the CYNENIA ASCII protocol. The connection
    /// manager is static, so all instances share a single physical connection.
    /// </summary>
    public class CyneniaReader : PribeVio.Ignite.BindableObject, ITagReader
    {
        /// <summary>
        /// Connect checks this manager first and returns early, reusing its transport, when it
        /// already reports a connection.
        /// </summary>
        private static IReaderConnectionManager ReaderConnectionManager = new ReaderConnectionManager();
        /// <summary>
        /// Each instance has its own commander, and it can only send once Connect or Configure sets
        /// its Transport to the manager's transport.
        /// </summary>
        private readonly AsciiCommander _asciiCommander;
        private readonly IInstrumentation _instrumentation;
        private readonly INamedReader _namedReader;
        /// <summary>
        /// Created in Connect, so it is null until Connect has run.
        /// </summary>
        private BarcodeCommand _barcodeCommand;
        private int _batteryLevel;
        private int _currentPower;
        private InventoryCommand _inventoryCommand;
        private bool _isConnected;
        private bool _isReadyToConfigure;
        /// <summary>
        /// Holds 100 until Connect or Configure loads the bounds from LibraryConfiguration.
        /// </summary>
        private int _maximumPower = 100;
        private int _minimumPower;
        /// <summary>
        /// Replaced on each ReadBarcode call; the barcode handler completes it only while it is
        /// still pending.
        /// </summary>
        private TaskCompletionSource<string> _readBarcodeTaskCompletionSource;
        private TaskCompletionSource<string> _readTagTaskCompletionSource;
        private ObservableCollection<string> _tags = new ObservableCollection<string>();
        /// <summary>
        /// Buffers the upper-cased EPCs of one inventory batch; created lazily by the transponder
        /// handler and replaced after each batch is raised.
        /// </summary>
        private List<string> chipIdsRead;

        public CyneniaReader(INamedReader namedReader, IInstrumentation instrumentation)
        {
            // Only this constructor stores a named reader, which Connect passes to ConnectAsync.
            _namedReader = namedReader ?? throw new TESSALinkException(nameof(namedReader));
            _instrumentation = instrumentation ?? throw new TESSALinkException(nameof(instrumentation));

            _asciiCommander = new AsciiCommander();
            _asciiCommander.AddSynchronousResponder();
            Name = namedReader.DisplayName;
            Description = namedReader.DisplayInfoLine;
            Image = "CYNENIA.png";
            Model = namedReader.DisplayName;
            BarcodeType = "CYNENIA";
            RFIDType = "CYNENIA";
        }


        /// <summary>
        /// Leaves _namedReader null, so Connect avoids passing null to ConnectAsync only when the
        /// shared manager is already connected.
        /// </summary>
        public CyneniaReader(IInstrumentation instrumentation, string displayName, string displayInfoLine)
        {
            _instrumentation = instrumentation ?? throw new TESSALinkException(nameof(instrumentation));

            _asciiCommander = new AsciiCommander();
            _asciiCommander.AddSynchronousResponder();
            Name = displayName;
            Description = displayInfoLine;
            Image = "CYNENIA.png";
            Model = displayName;
            BarcodeType = "CYNENIA";
            RFIDType = "CYNENIA";
        }


        public string BarcodeType { get; private set; }
        public int BatteryLevel { get => _batteryLevel; set => SetProperty(ref _batteryLevel, value); }
        public int CurrentPower { get => _currentPower; 
            set 
            { 
                // Values that are zero or below, or outside MinimumPower..MaximumPower, are
                // ignored rather than clamped; with bounds 10..30, setting 40 keeps the old value.
                if (value > 0 && value >= MinimumPower && value <= MaximumPower)
                    SetProperty(ref _currentPower, value); 
            } 
        }
        public string Description { get; private set; }
        public string Image { get; private set; }
        public bool IsConfigurable => true;
        public bool IsConnected { get => _isConnected; 
            set 
            { 
                SetProperty(ref _isConnected, value);
                // IsConfigurable is true here, so readiness simply mirrors IsConnected.
                IsReadyToConfigure = IsConfigurable && _isConnected;
            } 
        }
        public bool IsReadyToConfigure { get => _isReadyToConfigure; set => SetProperty(ref _isReadyToConfigure, value); }

        public int MaximumPower { get => _maximumPower; set => SetProperty(ref _maximumPower, value); }
        public int MinimumPower { get => _minimumPower; set => SetProperty(ref _minimumPower, value); }
        public string Model { get; private set; }
        public string Name { get; private set; }
        public string RFIDType { get; private set; }
        public string SerialNumber { get; private set; }
        public ObservableCollection<string> Tags { get => _tags; set => SetProperty(ref _tags, value); }

        private event Action<string, CYNENIASource> TagRead;

        public static async Task<ITagReader[]> ListAvailableReaders(IInstrumentation instrumentation)
        {
            try
            {
                var availableReaders = await ReaderConnectionManager.ListAvailableReadersAsync();
                // A device is listed when its display name contains any one of these three codes.
                string[] supportedCyneniaDevices = new string[3] { "1166", "1153", "1128" };

                // Each matching device becomes a CyneniaReader built with the named-reader
                // constructor, so it can later connect to that device.
                return availableReaders
                    .Where(x => x.DisplayName.Contains(supportedCyneniaDevices[0])
                             || x.DisplayName.Contains(supportedCyneniaDevices[1])
                             || x.DisplayName.Contains(supportedCyneniaDevices[2]))
                    .Select(x => new CyneniaReader(x, instrumentation))
                    .ToArray();
            }
            catch (Exception)
            {
                // Any failure while listing, including one thrown by a reader constructor, gives
                // an empty array instead of an exception.
                return new ITagReader[0];
            }
        }

        public void Configure()
        {
            // Does nothing while the shared manager is disconnected.
            if (ReaderConnectionManager.IsConnected)
            {
                // The bounds are reloaded on every call, so a changed configuration takes effect
                // on the next Configure.
                MaximumPower = LibraryConfiguration.Current.MaximumOutputPower;
                MinimumPower = LibraryConfiguration.Current.MinimumOutputPower;

                // Responders are re-added only when the chain is empty, so those Connect already
                // added are not registered twice.
                if (_asciiCommander.ResponderChain == null || !_asciiCommander.ResponderChain.Any())
                {
                    _asciiCommander.AddResponder(_barcodeCommand.Responder);
                    _asciiCommander.AddResponder(_inventoryCommand.Responder);
                }

                // Binds to the shared transport if this commander has none, for example when
                // another instance opened the connection.
                if (_asciiCommander.Transport == null)
                {
                    _asciiCommander.Transport = ReaderConnectionManager.ConnectionTransport;
                }

                // Built fresh on each call with ResetParameters and TakeNoAction set and
                // OutputPower taken from CurrentPower; the stored _inventoryCommand that ReadTag
                // uses is left unchanged.
                var inventoryCommand = new InventoryCommand
                {
                    ResetParameters = true,
                    TakeNoAction = true,
                    IncludeTransponderRssi = TriState.Yes,
                    OutputPower = CurrentPower,
                };



                _asciiCommander.Execute(inventoryCommand);
            }

        }


        public async Task<bool> Connect()
        {
            try
            {

                // Both flags start false, so a failure at any later step leaves the reader shown
                // as disconnected.
                IsReadyToConfigure = false;
                IsConnected = false;

                // ScanTime 5 also sets ReadBarcode's fallback timeout to 6 seconds.
                _barcodeCommand = new BarcodeCommand() { ScanTime = 5, UseAlert = TriState.Yes };
                _barcodeCommand.BarcodeReceived += (object sender, BarcodeEventArgs e) =>
                {
                    // A barcode that arrives while a ReadBarcode call is waiting completes that
                    // call only; any other barcode is logged and raised to the whole app on the
                    // main thread.
                    if (_readBarcodeTaskCompletionSource != null && !_readBarcodeTaskCompletionSource.Task.IsCompleted)
                    {
                        _readBarcodeTaskCompletionSource.TrySetResult(e.Barcode);
                    }
                    else
                    {
                        // The tenant id is read from App.CurrentUser, so a current user is
                        // expected whenever a barcode arrives.
                        _instrumentation.TrackEvent("CYNENIA Reader - Barcode Read",
                            new Dictionary<string, string> { { "Tenant Id", App.CurrentUser.TenantId } },
                            new Dictionary<string, double> { { "Barcode Count", 1 } });

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            (Application.Current as App).RaiseBarcodeRead(e.Barcode);
                        });

                    }
                };
                _asciiCommander.AddResponder(_barcodeCommand.Responder);

                _inventoryCommand = new InventoryCommand();
                _inventoryCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
                {
                    if (chipIdsRead == null)
                    {
                        chipIdsRead = new List<string>();
                    }

                    // MoreAvailable marks a batch still in progress, so the EPC is only buffered;
                    // with three tags, two are buffered and the third triggers a single raise of
                    // all three.
                    if (e.MoreAvailable)
                    {
                        chipIdsRead.Add(e.Transponder.Epc.ToUpperInvariant());
                    }
                    else
                    {
                        chipIdsRead.Add(e.Transponder.Epc.ToUpperInvariant());

                        // The array is taken before the list is replaced, so the main-thread
                        // callback sees a fixed set of ids.
                        var chipIds = chipIdsRead.ToArray();

                        _instrumentation.TrackEvent("CYNENIA Reader - Tag Read",
                            new Dictionary<string, string> { { "Tenant Id", App.CurrentUser.TenantId } },
                            new Dictionary<string, double> { { "Tag Count", chipIds.Length } });

                        // RaiseTagRead subscribers therefore run on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            (Application.Current as App).RaiseTagRead(chipIds);
                        });
                        chipIdsRead = new List<string>();
                    }
                };
                _asciiCommander.AddResponder(_inventoryCommand.Responder);

                // If the shared connection is already open, this instance just binds to its
                // transport and skips loading power bounds and calling Configure.
                if (ReaderConnectionManager.IsConnected)
                {
                    _asciiCommander.Transport = ReaderConnectionManager.ConnectionTransport;
                    IsReadyToConfigure = true;
                    IsConnected = true;
                    return true;
                }

                // Opens the device given to the first constructor.
                await ReaderConnectionManager.ConnectAsync(_namedReader);

                if (ReaderConnectionManager.IsConnected)
                {
                    _asciiCommander.Transport = ReaderConnectionManager.ConnectionTransport;

                    MaximumPower = LibraryConfiguration.Current.MaximumOutputPower;
                    MinimumPower = LibraryConfiguration.Current.MinimumOutputPower;
                    // Starts at half the maximum, for example 15 for a maximum of 30; if that is
                    // zero or below MinimumPower, the CurrentPower setter keeps the old value.
                    CurrentPower = MaximumPower / 2;

                    // Replaces the inventory command created above, so ReadTag executes this one.
                    _inventoryCommand = new InventoryCommand();
                    _inventoryCommand.TransponderReceived += (object sender, TransponderDataEventArgs e) =>
                    {
                        if (chipIdsRead == null)
                        {
                            chipIdsRead = new List<string>();
                        }

                        if (e.MoreAvailable)
                        {
                            chipIdsRead.Add(e.Transponder.Epc.ToUpperInvariant());
                        }
                        else
                        {
                            chipIdsRead.Add(e.Transponder.Epc.ToUpperInvariant());

                            var chipIds = chipIdsRead.ToArray();

                            _instrumentation.TrackEvent("CYNENIA Reader - Tag Read",
                                new Dictionary<string, string> { { "Tenant Id", App.CurrentUser.TenantId } },
                                new Dictionary<string, double> { { "Tag Count", chipIds.Length } });

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                (Application.Current as App).RaiseTagRead(chipIds);
                            });
                            chipIdsRead = new List<string>();
                        }
                    };
                    _asciiCommander.AddResponder(_inventoryCommand.Responder);

                    // Sends the loaded power to the device before the reader is reported
                    // connected.
                    Configure();
                    

                    IsReadyToConfigure = true;
                    IsConnected = true;
                    return true;

                }

                return false;

            }

            catch
            {
                // Any exception, including one from ConnectAsync, is reported as a false result
                // instead of being thrown.
                IsReadyToConfigure = false;
                IsConnected = false;
                return false;
            }

        }

        public void Disconnect()
        {
            // Acts only while the shared manager is connected, and closing it affects every
            // instance that uses it.
            if (ReaderConnectionManager.IsConnected)
            {
                // Detaching first leaves this commander without a transport, so a later Configure
                // or Connect rebinds it.
                _asciiCommander.Transport = null;
                ReaderConnectionManager.Disconnect();
                IsConnected = false;
            }
        }

        public Task<string> ReadBarcode()
        {
            // Each call replaces the pending source, so the barcode handler can complete only the
            // newest read.
            _readBarcodeTaskCompletionSource = new TaskCompletionSource<string>();
            _barcodeCommand.Responder.ClearLastResponse();
            _asciiCommander.ExecuteCommand(_barcodeCommand, _barcodeCommand.Responder);
            // A scan that ends without a barcode raises no event, so the task completes with null
            // once the scan time (plus a second for the reply) is over.
            var taskCompletionSource = _readBarcodeTaskCompletionSource;
            // TrySetResult does nothing once a barcode has completed the task, so the timer cannot
            // overwrite a real result.
            Task.Delay(TimeSpan.FromSeconds(_barcodeCommand.ScanTime + 1)).ContinueWith(_ => taskCompletionSource.TrySetResult(null));
            return _readBarcodeTaskCompletionSource.Task;
        }

        public async Task ReadTag()
        {
            // Results arrive through the TransponderReceived handler set up in Connect, not
            // through the returned task, which completes once ExecuteCommand returns.
            _asciiCommander.ExecuteCommand(_inventoryCommand, _inventoryCommand.Responder);
        }

        public void SetPowerLevel(int powerLevel)
        {
            // Out-of-range levels are ignored, and an accepted level is sent to the device at once
            // through Configure; a level of 0 passes this check but is still rejected by the
            // CurrentPower setter.
            if (powerLevel <= MaximumPower && powerLevel >= MinimumPower)
            {

                CurrentPower = powerLevel;
                Configure();
            }
        }
    }
}

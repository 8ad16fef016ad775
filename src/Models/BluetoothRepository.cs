using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace CalroMex.Models
{
    //Scans for, connects to and keeps the Bluetooth devices: CalteLio shot timers and targets, both behind the UART service.
    public class BluetoothRepository : INotifyPropertyChanged
    {
        /// <summary>
        /// Scanning is filtered on this service id, and a device is usable only if both
        /// characteristics below are present.
        /// </summary>
        static readonly Guid kUartServiceId = new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        static readonly Guid kUartTxId = new Guid("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        static readonly Guid kUartRxId = new Guid("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");
        /// <summary>
        /// A device whose name contains this text, ignoring case, becomes a shot detector. Every
        /// other device becomes a target.
        /// </summary>
        const string kShotDetectorName = "CalteLio";
        const int kReconnectDelayMilliseconds = 1000;

        /// <summary>
        /// Lazy builds the single instance on first use, which requires App.BluetoothAdapter to be
        /// set by then.
        /// </summary>
        private static readonly Lazy<BluetoothRepository> _Instance = new Lazy<BluetoothRepository>(() => new BluetoothRepository());

        private readonly IAdapter _Adapter;
        /// <summary>
        /// Guards the device list, the link map and both id sets. Events are posted to the main
        /// thread, never raised while the lock is held.
        /// </summary>
        private readonly object _Lock = new object();
        private readonly List<BluetoothDevice> _ConnectedDevices = new List<BluetoothDevice>();
        private readonly Dictionary<Guid, IDevice> _Links = new Dictionary<Guid, IDevice>();
        private readonly HashSet<Guid> _Connecting = new HashSet<Guid>();
        private readonly HashSet<Guid> _Reconnecting = new HashSet<Guid>();
        private bool _IsDiscovering;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<NewDeviceDiscoveredEventArgs> NewDeviceDiscovered;
        public event EventHandler<NewDeviceConnectedEventArgs> DeviceConnected;
        public event EventHandler<Guid> DeviceDisconnected;
        public event EventHandler<Guid> FailedToConnect;
        public event EventHandler<Guid> DeviceLost;
        public event EventHandler DeviceScanStopped;

        private BluetoothRepository()
        {
            _Adapter = App.BluetoothAdapter;
            _Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            _Adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
        }

        public static BluetoothRepository Instance => _Instance.Value;

        /// <summary>
        /// Returns a copy, so callers can enumerate while connections change.
        /// </summary>
        public IEnumerable<BluetoothDevice> ConnectedDevices
        {
            get
            {
                lock (_Lock)
                    return _ConnectedDevices.ToList();
            }
        }

        public bool IsDiscovering
        {
            get { return _IsDiscovering; }
            private set
            {
                if (_IsDiscovering == value)
                    return;

                _IsDiscovering = value;
                // Property change notices are posted to the main thread for UI bindings.
                Post(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDiscovering))));
            }
        }

        //the cancellation of the "connection lost" alert; cancelled when a device connects again
        public CancellationTokenSource DeviceDisconnectedToken { get; private set; }

        public async Task DiscoverDevices()
        {
            // A call made while a scan is running returns at once.
            if (IsDiscovering)
                return;

            IsDiscovering = true;
            try
            {
                var manager = Xamarin.Forms.DependencyService.Get<Services.IBluetoothManager>();
                // Turns the adapter on when a platform manager exists. With none, scanning is
                // tried anyway.
                if (manager != null && !manager.IsAdapterEnabled)
                    manager.EnableAdapter();

                await _Adapter.StartScanningForDevicesAsync(new[] { kUartServiceId }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Scan failures are only logged. The finally still clears IsDiscovering and raises
                // DeviceScanStopped.
                App.Logger?.Debug("Bluetooth scan failed: " + ex.Message);
            }
            finally
            {
                IsDiscovering = false;
                Post(() => DeviceScanStopped?.Invoke(this, EventArgs.Empty));
            }
        }

        public async Task ConnectToDevice(Guid deviceId)
        {
            await Connect(deviceId, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Retries once a second until connected, cancelled, or the id is removed by
        /// DisconnectDevice. Failures here never raise FailedToConnect.
        /// </summary>
        public async Task AttemptReconnect(Guid deviceId, CancellationToken token)
        {
            // Added before the loop so IsReconnecting is true. DisconnectDevice removes the id to
            // end the loop.
            lock (_Lock)
                _Reconnecting.Add(deviceId);
            try
            {
                while (!token.IsCancellationRequested && IsReconnecting(deviceId))
                {
                    if (await Connect(deviceId, true).ConfigureAwait(false))
                        return;

                    // Cancellation during the delay throws and is caught below.
                    await Task.Delay(kReconnectDelayMilliseconds, token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                lock (_Lock)
                    _Reconnecting.Remove(deviceId);
            }
        }

        public async Task DisconnectDevice(Guid deviceId)
        {
            IDevice link;
            lock (_Lock)
            {
                // Removed even when the device is not connected, so any pending reconnect loop
                // still ends.
                _Reconnecting.Remove(deviceId);
                var device = _ConnectedDevices.FirstOrDefault(d => d.DeviceId == deviceId);
                if (device == null)
                    return;

                _ConnectedDevices.Remove(device);
                // State is updated under the lock, and the awaited disconnect runs outside it.
                _Links.TryGetValue(deviceId, out link);
                _Links.Remove(deviceId);
            }
            try
            {
                if (link != null)
                    await _Adapter.DisconnectDeviceAsync(link).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                App.Logger?.Debug("Bluetooth disconnect failed: " + ex.Message);
            }
            // Raised even if the adapter disconnect failed.
            Post(() => DeviceDisconnected?.Invoke(this, deviceId));
        }

        private bool IsReconnecting(Guid deviceId)
        {
            lock (_Lock)
                return _Reconnecting.Contains(deviceId);
        }

        //connects once; true when the device is (or already was) connected
        private async Task<bool> Connect(Guid deviceId, bool reconnect)
        {
            lock (_Lock)
            {
                // An existing connection counts as success. If another connect for the same id is
                // in flight, this returns false without waiting for it.
                if (_ConnectedDevices.Any(d => d.DeviceId == deviceId))
                    return true;
                if (!_Connecting.Add(deviceId))
                    return false;
            }
            try
            {
                var device = await Task.Run(() => Open(deviceId)).ConfigureAwait(false);
                // Listeners learn of the device first; then a shot detector is asked for status,
                // with the reconnect flag passed on.
                Post(() =>
                {
                    DeviceConnected?.Invoke(this, new NewDeviceConnectedEventArgs { Device = device });
                    (device as BluetoothShotDetector)?.RequestStatus(reconnect);
                });
                return true;
            }
            catch (Exception ex)
            {
                App.Logger?.Debug("Bluetooth connection to " + deviceId + " failed: " + ex.Message);
                // Only first connections report failure; reconnect loops retry silently.
                if (!reconnect)
                    Post(() => FailedToConnect?.Invoke(this, deviceId));
                return false;
            }
            finally
            {
                // Cleared on both success and failure, so the id can be tried again.
                lock (_Lock)
                    _Connecting.Remove(deviceId);
            }
        }

        private async Task<BluetoothDevice> Open(Guid deviceId)
        {
            var link = await _Adapter.ConnectToKnownDeviceAsync(deviceId).ConfigureAwait(false);
            try
            {
                var service = await link.GetServiceAsync(kUartServiceId).ConfigureAwait(false);
                var rx = service == null ? null : await service.GetCharacteristicAsync(kUartRxId).ConfigureAwait(false);
                var tx = service == null ? null : await service.GetCharacteristicAsync(kUartTxId).ConfigureAwait(false);
                // A missing service or characteristic is treated as an error. The catch below
                // disconnects the link before rethrowing.
                if (rx == null || tx == null)
                    throw new InvalidOperationException((link.Name ?? "The device") + " has no UART service.");

                BluetoothDevice device;
                if (link.Name != null && link.Name.IndexOf(kShotDetectorName, StringComparison.OrdinalIgnoreCase) >= 0)
                    device = new BluetoothShotDetector(deviceId, kUartServiceId, rx, tx);
                else
                    device = new BluetoothTarget(deviceId, kUartServiceId, rx, tx);

                // A device is registered only after both characteristics are found, so
                // ConnectedDevices never lists a half-opened link.
                lock (_Lock)
                {
                    _Links[deviceId] = link;
                    _ConnectedDevices.Add(device);
                }
                return device;
            }
            catch
            {
                await _Adapter.DisconnectDeviceAsync(link).ConfigureAwait(false);
                throw;
            }
        }

        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            var device = e.Device;
            // Devices without a name are not reported.
            if (device == null || string.IsNullOrEmpty(device.Name))
                return;

            Post(() => NewDeviceDiscovered?.Invoke(this, new NewDeviceDiscoveredEventArgs { Name = device.Name, DeviceId = device.Id }));
        }

        private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            // Ignores links this repository is not holding, such as one already removed by
            // DisconnectDevice.
            var deviceId = e.Device.Id;
            lock (_Lock)
            {
                var device = _ConnectedDevices.FirstOrDefault(d => d.DeviceId == deviceId);
                if (device == null)
                    return;

                _ConnectedDevices.Remove(device);
                _Links.Remove(deviceId);
            }
            // A lost link shows an alert and raises DeviceLost, never DeviceDisconnected.
            ShowDisconnectedError(e.Device.Name);
            Post(() => DeviceLost?.Invoke(this, deviceId));
        }

        private void ShowDisconnectedError(string deviceName)
        {
            // Only one alert shows at a time: while a token exists and is not cancelled, later
            // losses show nothing.
            if (DeviceDisconnectedToken != null && !DeviceDisconnectedToken.IsCancellationRequested)
                return;

            // Kept in a local so the finally clears the property only when no newer token has
            // replaced it.
            var token = DeviceDisconnectedToken = new CancellationTokenSource();
            Post(async () =>
            {
                string message = "The connection to " + deviceName + " has been lost. It may have gone out " +
                    "of range or been turned off. A connection will be re-established when the device comes back " +
                    "into range or is turned back on.";
                try
                {
                    // Any error from the dialog, including cancellation, is swallowed.
                    await App.ViewModelLocator.DialogService.ShowError(message, "Connection Lost", "OK", () => { }, token.Token);
                }
                catch
                { }
                finally
                {
                    if (DeviceDisconnectedToken == token)
                        DeviceDisconnectedToken = null;
                }
            });
        }

        /// <summary>
        /// Every event reaches listeners on the main thread, queued rather than run inline.
        /// </summary>
        private static void Post(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }
}

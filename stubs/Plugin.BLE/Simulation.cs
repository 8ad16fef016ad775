// Stand-in for Plugin.BLE: the simulated radio (adapter, devices, GATT) and the public SimulatedPeripheral
// that tests and the host drive. Bytes only: no device protocol here. Not the real package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE.Abstractions
{
    public sealed class SimulatedPeripheral
    {
        public static readonly Guid UartServiceId = new Guid("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly Guid UartTxId = new Guid("6e400002-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly Guid UartRxId = new Guid("6e400003-b5a3-f393-e0a9-e50e24dcca9e");

        private static readonly object _RegistryLock = new object();
        private static List<SimulatedPeripheral> _Registry;

        private readonly object _Lock = new object();
        private readonly List<(Guid Service, Guid Id, bool Write, bool Notify)> _Characteristics = new List<(Guid, Guid, bool, bool)>();
        private readonly Dictionary<Guid, List<byte[]>> _Written = new Dictionary<Guid, List<byte[]>>();
        private bool _InRange = true;

        public SimulatedPeripheral(string name, string kind = null, Guid? id = null)
        {
            Name = name;
            Kind = kind;
            Id = id ?? IdFromName(name);
            AddCharacteristic(UartServiceId, UartRxId, false, true);
            AddCharacteristic(UartServiceId, UartTxId, true, false);
        }

        public event Action<SimulatedPeripheral, Guid, byte[]> WriteReceived;

        public Guid Id { get; }
        public string Name { get; set; }
        public string Kind { get; set; }
        public int Rssi { get; set; } = -60;
        public bool IsConnected => Link != null;
        internal SimDevice Link { get; set; }

        public bool InRange
        {
            get { return _InRange; }
            set
            {
                _InRange = value;
                if (!value)
                {
                    Disconnect();
                }
            }
        }

        public IReadOnlyList<Guid> Services
        {
            get { lock (_Lock) return _Characteristics.Select(c => c.Service).Distinct().ToList(); }
        }

        public static IReadOnlyList<SimulatedPeripheral> All
        {
            get { lock (_RegistryLock) return Registry().ToList(); }
        }

        public static SimulatedPeripheral Register(SimulatedPeripheral peripheral)
        {
            lock (_RegistryLock)
            {
                var list = Registry();
                list.RemoveAll(p => p.Id == peripheral.Id);
                list.Add(peripheral);
            }
            return peripheral;
        }

        public static void Unregister(SimulatedPeripheral peripheral)
        {
            lock (_RegistryLock) Registry().Remove(peripheral);
            peripheral.Disconnect();
        }

        public static void Reset()
        {
            foreach (var p in All)
            {
                p.Disconnect();
            }
            lock (_RegistryLock) _Registry = null;
        }

        public static SimulatedPeripheral Find(string name) => All.FirstOrDefault(p => p.Name == name);

        public static SimulatedPeripheral Find(Guid id) => All.FirstOrDefault(p => p.Id == id);

        public static Guid IdFromName(string name)
        {
            var h = MD5.HashData(Encoding.UTF8.GetBytes(name ?? ""));
            return new Guid(0, 0, 0, 0, 0, h[0], h[1], h[2], h[3], h[4], h[5]);
        }

        public void AddCharacteristic(Guid service, Guid characteristic, bool canWrite, bool canNotify)
        {
            lock (_Lock) _Characteristics.Add((service, characteristic, canWrite, canNotify));
        }

        public IReadOnlyList<byte[]> Written(Guid characteristic)
        {
            lock (_Lock) return _Written.TryGetValue(characteristic, out var l) ? l.ToList() : new List<byte[]>();
        }

        public void ClearWritten()
        {
            lock (_Lock) _Written.Clear();
        }

        public bool IsNotifying(Guid characteristic) => Link?.Find(characteristic)?.Updating == true;

        public bool Notify(Guid characteristic, byte[] data)
        {
            var c = Link?.Find(characteristic);
            return c != null && c.Deliver((byte[])data.Clone());
        }

        public void Disconnect()
        {
            var link = Link;
            link?.Adapter.Drop(link, true);
        }

        internal bool HasService(Guid service)
        {
            lock (_Lock) return _Characteristics.Any(c => c.Service == service);
        }

        internal List<(Guid Service, Guid Id, bool Write, bool Notify)> Layout()
        {
            lock (_Lock) return _Characteristics.ToList();
        }

        internal void Receive(Guid characteristic, byte[] data)
        {
            lock (_Lock)
            {
                if (!_Written.TryGetValue(characteristic, out var l))
                {
                    _Written[characteristic] = l = new List<byte[]>();
                }
                l.Add(data);
            }
            WriteReceived?.Invoke(this, characteristic, data);
        }

        private static List<SimulatedPeripheral> Registry()
        {
            if (_Registry == null)
            {
                _Registry = new List<SimulatedPeripheral>();
                var env = Environment.GetEnvironmentVariable("CALROMEX_BLE_DEVICES") ?? "";
                foreach (var part in env.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var i = part.IndexOf('=');
                    var p = i < 0 ? new SimulatedPeripheral(part) : new SimulatedPeripheral(part.Substring(0, i).Trim(), part.Substring(i + 1).Trim());
                    _Registry.RemoveAll(x => x.Id == p.Id);
                    _Registry.Add(p);
                }
            }
            return _Registry;
        }
    }
}

namespace Plugin.BLE
{
    internal sealed class SimBluetoothLE : IBluetoothLE
    {
        public BluetoothState State => BluetoothState.On;
        public bool IsAvailable => true;
        public bool IsOn => true;
        public IAdapter Adapter { get; } = new SimAdapter();
    }

    internal sealed class SimAdapter : IAdapter
    {
        private readonly object _Lock = new object();
        private readonly Dictionary<Guid, SimDevice> _Devices = new Dictionary<Guid, SimDevice>();
        private readonly List<IDevice> _Discovered = new List<IDevice>();
        private readonly List<IDevice> _Connected = new List<IDevice>();
        private CancellationTokenSource _ScanCts;

        public event EventHandler<DeviceEventArgs> DeviceAdvertised;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning { get; private set; }
        public int ScanTimeout { get; set; } = 10000;

        public IReadOnlyList<IDevice> DiscoveredDevices
        {
            get { lock (_Lock) return _Discovered.ToList(); }
        }

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get { lock (_Lock) return _Connected.ToList(); }
        }

        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (IsScanning)
            {
                return;
            }
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            lock (_Lock)
            {
                _ScanCts = cts;
                _Discovered.Clear();
            }
            IsScanning = true;
            var seen = new HashSet<Guid>();
            var end = DateTime.UtcNow.AddMilliseconds(ScanTimeout);
            var timedOut = false;
            try
            {
                while (true)
                {
                    foreach (var p in SimulatedPeripheral.All)
                    {
                        if (!p.InRange || p.IsConnected || seen.Contains(p.Id) || (serviceUuids != null && serviceUuids.Length > 0 && !serviceUuids.Any(p.HasService)))
                        {
                            continue;
                        }
                        var d = DeviceFor(p);
                        if (deviceFilter != null && !deviceFilter(d))
                        {
                            continue;
                        }
                        seen.Add(p.Id);
                        lock (_Lock) _Discovered.Add(d);
                        DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = d });
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = d });
                    }
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        timedOut = true;
                        break;
                    }
                    await Task.Delay(left < TimeSpan.FromMilliseconds(100) ? left : TimeSpan.FromMilliseconds(100), cts.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                lock (_Lock)
                {
                    if (_ScanCts == cts)
                    {
                        _ScanCts = null;
                        IsScanning = false;
                    }
                }
            }
            if (timedOut)
            {
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            lock (_Lock)
            {
                _ScanCts?.Cancel();
                _ScanCts = null;
                IsScanning = false;
            }
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var d = (SimDevice)device;
            var p = d.Peripheral;
            if (!SimulatedPeripheral.All.Contains(p) || !p.InRange)
            {
                throw new DeviceConnectionException(d.Id, d.Name, "Simulated peripheral is not in range.");
            }
            lock (_Lock)
            {
                if (d.State == DeviceState.Connected)
                {
                    return Task.CompletedTask;
                }
                d.Open();
                p.Link = d;
                _Connected.Add(d);
            }
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = d });
            return Task.CompletedTask;
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken))
        {
            var p = SimulatedPeripheral.Find(deviceGuid);
            if (p == null)
            {
                throw new DeviceConnectionException(deviceGuid, "", "No simulated peripheral with this id.");
            }
            var d = DeviceFor(p);
            await ConnectToDeviceAsync(d, connectParameters, cancellationToken).ConfigureAwait(false);
            return d;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            Drop((SimDevice)device, false);
            return Task.CompletedTask;
        }

        internal void Drop(SimDevice d, bool lost)
        {
            lock (_Lock)
            {
                if (d.State != DeviceState.Connected)
                {
                    return;
                }
                d.Close();
                if (d.Peripheral.Link == d)
                {
                    d.Peripheral.Link = null;
                }
                _Connected.Remove(d);
            }
            if (lost)
            {
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = d, ErrorMessage = "Connection lost." });
            }
            else
            {
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = d });
            }
        }

        private SimDevice DeviceFor(SimulatedPeripheral p)
        {
            lock (_Lock)
            {
                if (!_Devices.TryGetValue(p.Id, out var d) || (d.Peripheral != p && d.State != DeviceState.Connected))
                {
                    _Devices[p.Id] = d = new SimDevice(this, p);
                }
                return d;
            }
        }
    }

    internal sealed class SimDevice : IDevice
    {
        private List<SimService> _Services = new List<SimService>();

        public SimDevice(SimAdapter adapter, SimulatedPeripheral peripheral)
        {
            Adapter = adapter;
            Peripheral = peripheral;
        }

        public SimAdapter Adapter { get; }
        public SimulatedPeripheral Peripheral { get; }
        public Guid Id => Peripheral.Id;
        public string Name => Peripheral.Name;
        public int Rssi => Peripheral.Rssi;
        public DeviceState State { get; private set; }

        public void Open()
        {
            _Services = Peripheral.Layout().GroupBy(c => c.Service).Select(g => new SimService(this, g.Key, g)).ToList();
            State = DeviceState.Connected;
        }

        public void Close()
        {
            State = DeviceState.Disconnected;
            _Services = new List<SimService>();
        }

        public SimCharacteristic Find(Guid id) => _Services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Id == id);

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult<IReadOnlyList<IService>>(_Services.ToList());
        }

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult<IService>(_Services.FirstOrDefault(s => s.Id == id));
        }

        public override string ToString() => Name;
    }

    internal sealed class SimService : IService
    {
        public SimService(SimDevice device, Guid id, IEnumerable<(Guid Service, Guid Id, bool Write, bool Notify)> layout)
        {
            Device = device;
            Id = id;
            Characteristics = layout.Select(c => new SimCharacteristic(this, c.Id, c.Write, c.Notify)).ToList();
        }

        public Guid Id { get; }
        public IDevice Device { get; }
        public List<SimCharacteristic> Characteristics { get; }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult<IReadOnlyList<ICharacteristic>>(Characteristics.ToList());
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult<ICharacteristic>(Characteristics.FirstOrDefault(c => c.Id == id));
        }
    }

    internal sealed class SimCharacteristic : ICharacteristic
    {
        private readonly SimService _Service;

        public SimCharacteristic(SimService service, Guid id, bool canWrite, bool canUpdate)
        {
            _Service = service;
            Id = id;
            CanWrite = canWrite;
            CanUpdate = canUpdate;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Guid Id { get; }
        public string Uuid => Id.ToString();
        public byte[] Value { get; private set; }
        public string StringValue => Value == null ? string.Empty : Encoding.UTF8.GetString(Value);
        public bool CanRead => true;
        public bool CanWrite { get; }
        public bool CanUpdate { get; }
        public IService Service => _Service;
        public bool Updating { get; private set; }

        private SimDevice Device => (SimDevice)_Service.Device;
        private bool Live => Device.State == DeviceState.Connected && Device.Find(Id) == this;

        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult(Value ?? new byte[0]);
        }

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!CanWrite)
            {
                throw new InvalidOperationException("Characteristic does not support write.");
            }
            if (!Live)
            {
                return Task.FromResult(false);
            }
            Device.Peripheral.Receive(Id, (byte[])data.Clone());
            return Task.FromResult(true);
        }

        public Task StartUpdatesAsync()
        {
            if (!CanUpdate)
            {
                throw new InvalidOperationException("Characteristic does not support update.");
            }
            if (!Live)
            {
                throw new InvalidOperationException("Device is not connected.");
            }
            Updating = true;
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync()
        {
            Updating = false;
            return Task.CompletedTask;
        }

        public bool Deliver(byte[] data)
        {
            Value = data;
            if (!Updating)
            {
                return false;
            }
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            return true;
        }
    }
}

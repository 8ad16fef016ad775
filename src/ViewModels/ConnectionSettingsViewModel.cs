/*
 * Runs the screen that lists and connects Bluetooth devices. The refresh command starts a
 * discovery scan on the shared repository. The repository's events then add, connect, disconnect
 * and reconnect entries in DeviceList, each one a DeviceConnectionViewModel. A new entry loads any
 * settings saved as JSON in the application properties under its id, and entries marked for
 * auto-reconnect are queued and connected one after another. Changing an entry's IsConnected calls
 * back into the repository to connect or disconnect it, and a connected shot detector is also
 * handed to the shot timer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CalroMex.Models;
using CalroMex.Services;
using Xamarin.Forms;

namespace CalroMex.ViewModels
{
    /// <summary>
    /// The repository events are hooked only on the first refresh, so none of the Bluetooth
    /// handlers below run before RefreshDeviceListCommand has executed once.
    /// </summary>
    public class ConnectionSettingsViewModel : ViewModelBase
    {

          #region Fields and Properties
        private ObservableCollection<DeviceConnectionViewModel> _DeviceList;
        /// <summary>
        /// The list of devices that are being shown for connection
        /// </summary>
        public ObservableCollection<DeviceConnectionViewModel> DeviceList
        {
            get { return _DeviceList; }
            private set
            {
                if (Equals(DeviceList, value))
                    return;

                _DeviceList = value;
                // DevicesFound and ShowNoDevicesMessage are computed from this collection's count,
                // so they are raised too. Adding items later does not pass through this setter,
                // which is why the discovery handler raises them itself.
                OnPropertyChanged(nameof(DevicesFound));
                OnPropertyChanged(nameof(ShowNoDevicesMessage));
                OnPropertyChanged(nameof(DeviceList));
            }
        }

        /// <summary>
        /// Ids of discovered devices whose saved settings ask for auto-reconnect, kept in discovery
        /// order. It is created on first need and stays null if no such device is seen. After each
        /// successful connection, the head of this list is the next device to connect.
        /// </summary>
        private List<Guid> _AwaitingConnection;

        /// <summary>
        /// Bluetooth manager
        /// </summary>
        private BluetoothRepository _Bluetooth;

        private Command _RefreshDeviceListCommand;
        /// <summary>
        /// Command to refresh the list of devices
        /// </summary>
        public Command RefreshDeviceListCommand
        {
            get { return _RefreshDeviceListCommand; }
            private set
            {
                if (Equals(_RefreshDeviceListCommand, value))
                    return;
                _RefreshDeviceListCommand = value;
                OnPropertyChanged(nameof(RefreshDeviceListCommand));
            }
        }

        private bool _IsDeviceListRefreshing;
        /// <summary>
        /// True if the list is being refreshed
        /// </summary>
        public bool IsDeviceListRefreshing
        {
            get { return _IsDeviceListRefreshing; }
            set
            {
                if (value == _IsDeviceListRefreshing)
                    return;

                _IsDeviceListRefreshing = value;
                OnPropertyChanged(nameof(IsDeviceListRefreshing));
                // CanRefreshDeviceList reads this flag, so ChangeCanExecute lets bound controls
                // disable refresh while a scan runs.
                RefreshDeviceListCommand.ChangeCanExecute();
            }
        }

        private bool _IsViewVisible;
        /// <summary>
        /// Gets or sets whether or not the view is currently displayed to the user
        /// </summary>
        public bool IsViewVisible
        {
            get { return _IsViewVisible; }
            set
            {
                if (value == _IsViewVisible)
                    return;

                _IsViewVisible = value;
                OnPropertyChanged(nameof(IsViewVisible));
            }
        }
       
        /// <summary>
        /// Cleared once the first auto-reconnect device starts connecting. Later queued devices are
        /// started one at a time from Bluetooth_DeviceConnected instead.
        /// </summary>
        private bool _FirstDevice = true;
        private int? _LatestBluetoothShotDetectorFirmwareVersion;
        /// <summary>
        /// Gets the latest version of the shot detector firmware known to the program
        /// </summary>
        public int? LatestBluetoothShotDetectorFirmwareVersion
        {
            get { return _LatestBluetoothShotDetectorFirmwareVersion; }
            private set
            {
                if (Equals(LatestBluetoothShotDetectorFirmwareVersion, value))
                    return;

                if (value == _LatestBluetoothShotDetectorFirmwareVersion)
                    return;

                _LatestBluetoothShotDetectorFirmwareVersion = value;
                OnPropertyChanged(nameof(LatestBluetoothShotDetectorFirmwareVersion));
            }
        }

        private string _LatestBluetoothShotDetectorFirmwareUrl;
        /// <summary>
        /// Gets the website to download the latest Bluetooth shot detector firmare from
        /// </summary>
        public string LatestBluetoothShotDetectorFirmwareUrl
        {
            get { return _LatestBluetoothShotDetectorFirmwareUrl; }
            private set
            {
                if (value == _LatestBluetoothShotDetectorFirmwareUrl)
                    return;

                _LatestBluetoothShotDetectorFirmwareUrl = value;
                OnPropertyChanged(nameof(LatestBluetoothShotDetectorFirmwareUrl));
            }
        }

        /// <summary>
        /// Shared by every reconnect attempt started from Bluetooth_DeviceLost.
        /// </summary>
        CancellationTokenSource _ReconnectTokens = new CancellationTokenSource();

        /// <summary>
        /// Token for the connection-lost dialog. ShowDisconnectedError swaps in a new source once
        /// this one is cancelled, so a later dialog gets a live token. Bluetooth_DeviceConnected
        /// cancels it to close the dialog when a device connects.
        /// </summary>
        CancellationTokenSource _DeviceLostTokens = new CancellationTokenSource();

        /// <summary>
        /// Gets how many devices have been found
        /// </summary>
        public string DevicesFound { get { return "Devices Found: " + DeviceList.Count; } }

        private string _ConnectedDevices;

        private IDialogService _DialogService;
        /// <summary>
        /// Gets how many devices are connected now
        /// </summary>
        public string ConnectedDevices
        {
            get { return "Connected Devices: " + _ConnectedDevices; }
            set
            {
                if (string.Equals(_ConnectedDevices, value, StringComparison.Ordinal))
                    return;

                // The assigned value only decides whether a recount happens. The stored text is
                // always recounted from DeviceList, so three entries with two of them connected
                // give "2", shown as "Connected Devices: 2".
                int deviceCount = 0;
                foreach (var device in DeviceList)
                {
                    if (device.IsConnected)
                        deviceCount++;
                }
                _ConnectedDevices = deviceCount.ToString();

                OnPropertyChanged(nameof(ConnectedDevices));
            }
        }

        /// <summary>
        /// Gets whether or not to show the no device message, if nessesary
        /// </summary>
        public bool ShowNoDevicesMessage
        {
            // True when the list is empty. Count is never negative, so this acts as a test for
            // zero.
            get { return DeviceList.Count <= 0; }
        }
        #endregion

        /// <summary>
        /// Creates a new instance of <see cref="ConnectionSettingsViewModel"/>
        /// </summary>
        /// <param name="dialogService">The service to use for displaying dialogs</param>
        public ConnectionSettingsViewModel(IDialogService dialogService)
        {
            _DialogService = dialogService;

            DeviceList = new ObservableCollection<DeviceConnectionViewModel>();

            // CanRefreshDeviceList guards the command, so it cannot start again while
            // IsDeviceListRefreshing is true.
            RefreshDeviceListCommand = new Command(RefreshDeviceList, CanRefreshDeviceList);
        }

        #region Bluetooth Device Handling
        private bool CanRefreshDeviceList(object arg)
        {
            return !IsDeviceListRefreshing;
        }

        private async void RefreshDeviceList(object obj)
        {
            IsDeviceListRefreshing = true;

            // _Bluetooth is never reset, so the singleton is fetched and its events are subscribed
            // exactly once and the handlers are never attached twice.
            if (_Bluetooth == null)
            {
                _Bluetooth = BluetoothRepository.Instance;

                //register for the events that we need to know about the bluetooth scanning with
                _Bluetooth.NewDeviceDiscovered += Bluetooth_NewDeviceDiscovered;
                _Bluetooth.DeviceConnected += Bluetooth_DeviceConnected;
                _Bluetooth.DeviceDisconnected += Bluetooth_DeviceDisconnected;
                _Bluetooth.FailedToConnect += Bluetooth_FailedToConnect;
                _Bluetooth.PropertyChanged += Bluetooth_PropertyChanged;
                _Bluetooth.DeviceScanStopped += Bluetooth_DeviceScanStopped;
                _Bluetooth.DeviceLost += Bluetooth_DeviceLost;
            }
            await _Bluetooth.DiscoverDevices();

            // Raised after the awaited scan so the labels reflect what discovery found.
            OnPropertyChanged(nameof(DevicesFound));
            OnPropertyChanged(nameof(ConnectedDevices));
        }

        /// <summary>
        /// Ids that are not in the list are ignored. If the lost device is the timer's current shot
        /// detector, it is taken off the timer and AddRecoverShotToList is called. The entry is
        /// then marked as waiting, and a reconnect is awaited with the shared reconnect token.
        /// </summary>
        private async void Bluetooth_DeviceLost(object sender, Guid e)
        {
            var deviceVM = DeviceList.FirstOrDefault(d => d.DeviceId == e);
            if (deviceVM != null)
            {
                if (App.ViewModelLocator.ShotTimer.BluetoothDetector?.DeviceId == e)
                {
                    App.ViewModelLocator.ShotTimer.RemoveBluetoothShotDetector();
                    App.ViewModelLocator.ShotTimer.AddRecoverShotToList();
                }
                deviceVM.IsWaitingOnConnection = true;
                await _Bluetooth.AttemptReconnect(e, _ReconnectTokens.Token);
            }
        }

        /// <summary>
        /// Shows the connection-lost error, and the dialog's callback opens a new
        /// ConnectionSettingsPage. Bluetooth_DeviceConnected can dismiss the dialog through
        /// _DeviceLostTokens, and any exception from the dialog call is swallowed by the empty
        /// catch.
        /// </summary>
        private void ShowDisconnectedError(string deviceName)
        {
            //if the token is already cancelled, make a new one
            if (_DeviceLostTokens.IsCancellationRequested)
                _DeviceLostTokens = new CancellationTokenSource();

            // The dialog and the navigation both run through BeginInvokeOnMainThread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var dialog = App.ViewModelLocator.DialogService;

                string message = "The connection to " + deviceName + " has been lost. It may have gone out " +
                    "of range or been turned off. A connection will be re-established when the device comes back " +
                    "into range or is turned back on.";
                try
                {
                    await dialog.ShowError(message, "Connection Lost", "OK", () =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.Navigation.PushAsync(new ConnectionSettingsPage());
                        });
                    }, _DeviceLostTokens.Token);
                }
                catch
                { }
            });
        }

        /// <summary>
        /// Gets the latest shot detector firmware version available for this app
        /// </summary>
        public void GetLatestBluetoothFirmwareVersion()
        {
            var client = ServicesFactory.CreateUpdatesService();
            // The completion handler is attached before GetCurrentVersionAsync starts. When there
            // is an error or a null result, both properties keep their previous values.
            client.GetCurrentVersionCompleted += (s, e) =>
            {
                if (e.Error == null && e.Result != null)
                {
                    LatestBluetoothShotDetectorFirmwareUrl = e.Result.InstallerUrl;
                    // Only the Major part of the returned version is kept, so a result of 3.2
                    // stores 3.
                    LatestBluetoothShotDetectorFirmwareVersion = e.Result.CurrentVersion.Major;
                }
            };
            client.GetCurrentVersionAsync("CalteLioBLEFirmware", "{00000000-0000-0000-0000-000000000000}");
        }

        private static object ItemsLock = new object();

        /// <summary>
        /// Clears both flags so the entry shows neither connected nor pending. When IsConnected was
        /// true, setting it false first runs NewDevice_PropertyChanged, which sets
        /// IsWaitingOnConnection to true and calls DisconnectDevice. The next line then resets that
        /// flag.
        /// </summary>
        private void Bluetooth_FailedToConnect(object sender, Guid e)
        {
            var deviceVM = DeviceList.FirstOrDefault(d => d.DeviceId == e);
            if (deviceVM != null)
            {
                deviceVM.IsConnected = false;
                deviceVM.IsWaitingOnConnection = false;
            }
        }

        /// <summary>
        /// Mirrors the repository's IsDiscovering into IsDeviceListRefreshing. When a scan ends
        /// while the view is visible, a new refresh starts at once, so discovery keeps cycling for
        /// as long as the page is shown.
        /// </summary>
        private void Bluetooth_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BluetoothRepository.IsDiscovering))
            {
                IsDeviceListRefreshing = _Bluetooth.IsDiscovering;

                //if no longer discovering, refresh the list again if this page is visible to the user
                if (!IsDeviceListRefreshing && RefreshDeviceListCommand.CanExecute(null) && IsViewVisible)
                    RefreshDeviceListCommand.Execute(null);
            }
        }

        /// <summary>
        /// The low-battery handler is removed before the Device reference is dropped, so the old
        /// device no longer raises alerts into this view model. If the device is the timer's shot
        /// detector, it is removed from the timer. Unlike Bluetooth_DeviceLost, this handler starts
        /// no reconnect.
        /// </summary>
        private void Bluetooth_DeviceDisconnected(object sender, Guid e)
        {
            var device = DeviceList.FirstOrDefault(d => d.DeviceId == e);
            if(device != null)
            {
                device.IsConnected = false;
                if(device.Device != null)
                    device.Device.LowBatteryAlert -= BluetoothDevice_LowBatteryAlert;
                device.Device = null;
                device.IsWaitingOnConnection = false;

                //remove the shot detector from the timer, if it is the shot detector
                if (App.ViewModelLocator.ShotTimer.BluetoothDetector?.DeviceId == e)
                    App.ViewModelLocator.ShotTimer.RemoveBluetoothShotDetector();
            }
        }

        private void Bluetooth_DeviceConnected(object sender, NewDeviceConnectedEventArgs e)
        {
            //cancel the disconnect device alert
            if (_Bluetooth.DeviceDisconnectedToken != null && !_Bluetooth.DeviceDisconnectedToken.IsCancellationRequested)
                _Bluetooth.DeviceDisconnectedToken.Cancel();

            var foundDevice = DeviceList.FirstOrDefault(d => d.DeviceId == e.Device.DeviceId);
            if (foundDevice != null)
            {
                // If the flag was false, this raises PropertyChanged, and
                // NewDevice_PropertyChanged marks the entry as waiting and calls ConnectToDevice.
                // The waiting flag is cleared again a few lines below.
                foundDevice.IsConnected = true;


                try
                {
                    //cancel the device lost dialog if it is being shown
                    if (_DeviceLostTokens != null && !_DeviceLostTokens.IsCancellationRequested)
                        _DeviceLostTokens.Cancel();
                }
                catch (Exception ex)
                { }

                foundDevice.IsWaitingOnConnection = false;
                //remove this device from the connectin queue if it is in there
                if (_AwaitingConnection != null && _AwaitingConnection.Count > 0 && _AwaitingConnection.Contains(e.Device.DeviceId))
                    _AwaitingConnection.Remove(e.Device.DeviceId);

                // The next queued id is connected on a new thread, so each connection starts the
                // next one. For example, with a queue of [A, B, C], A connects and is removed, so
                // B starts; when B connects, C starts.
                if (_AwaitingConnection != null && _AwaitingConnection.Count > 0)
                    new Thread(new ThreadStart(async () => await _Bluetooth.ConnectToDevice(_AwaitingConnection[0]))).Start();

                // Fetches the repository's connected device object with this id, so battery alerts
                // and settings can be attached to it.
                var device = _Bluetooth.ConnectedDevices.Where(d => d.DeviceId == foundDevice.DeviceId).FirstOrDefault();

              
                device.LowBatteryAlert += BluetoothDevice_LowBatteryAlert;

                foundDevice.Device = device;

                // Stored settings are cast to the target's own settings type. With none stored,
                // the target gets Right 10, Center 70 and Left 130, and the entry keeps that same
                // object, so both refer to one settings instance.
                if (device is BluetoothTarget)
                {
                    var target = (BluetoothTarget)device;
                    //if device settings were found in the stored properties
                    if (foundDevice.Settings != null)
                        target.Settings = (BluetoothTargetSettings)foundDevice.Settings;
                    else
                    {
                        //Set default target settings
                        target.Settings = new BluetoothTargetSettings()
                        {
                            Right = 10,
                            Center = 70,
                            Left = 130
                        };
                        foundDevice.Settings = target.Settings;
                    }
                }
                else if (device is BluetoothShotDetector)
                {
                    var shotDetector = (BluetoothShotDetector)device;
                    // A shot detector takes the stored settings or a new default, the entry keeps
                    // that same object, and the detector is then handed to the shot timer for shot
                    // detection.
                    shotDetector.Settings = foundDevice.Settings ?? new BluetoothShotDetectorSettings();

                    //use default settings if there are no settings stored in our settings
                    if (foundDevice.Settings == null)
                    {
                        foundDevice.Settings = shotDetector.Settings;
                    }
                    App.ViewModelLocator.ShotTimer.SetupBluetoothShotDetection(shotDetector);
                }
            }

        }

        /// <summary>
        /// The sender must be a BluetoothDevice that has an entry in the list. The message uses the
        /// entry's Name, which SetDeviceName replaces with the settings' nickname when one exists,
        /// and it is shown on the main thread.
        /// </summary>
        private void BluetoothDevice_LowBatteryAlert(object sender, EventArgs e)
        {
            var device = sender as BluetoothDevice;
            if (device == null)
                return;

            var foundDevice = DeviceList.FirstOrDefault(d => d.DeviceId == device.DeviceId);

            if (foundDevice != null)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _DialogService.ShowMessage(foundDevice.Name + " has a low battery. It is recommended that you begin charging it " +
                        "or it may not function as expected.", "Low Battery");
                });
        }




        private void Bluetooth_DeviceScanStopped(object sender, EventArgs e)
        {

        }

        private void Bluetooth_NewDeviceDiscovered(object sender, NewDeviceDiscoveredEventArgs e)
        {
            // Devices are matched by id, so repeated scans never add the same device twice.
            if (!DeviceList.Any(d => d.DeviceId == e.DeviceId))
            {
                var newDevice = new DeviceConnectionViewModel
                {
                    DeviceId = e.DeviceId,
                    Name = e.Name
                };
                newDevice.PropertyChanged += NewDevice_PropertyChanged;

                DeviceList.Add(newDevice);
                OnPropertyChanged(nameof(DevicesFound));

                // Saved settings are keyed by the string form of the device id, which is the same
                // key SaveDeviceSettings writes.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey(newDevice.DeviceId.ToString()))
                {
                    var settingsJson = (string)Xamarin.Forms.Application.Current.Properties[newDevice.DeviceId.ToString()];

                    //serializing as the base class to get type of settings
                    var baseDeviceSettings = JsonConvert.DeserializeObject<BluetoothDeviceSettings>(settingsJson, new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto
                    });
                    // The JSON is read once as the base type to learn DeviceType, then read again
                    // as the matching concrete settings type. For any other DeviceType, Settings
                    // stays null.
                    if (baseDeviceSettings.DeviceType == BluetoothDeviceType.Target)
                    {
                        var deviceSettings = JsonConvert.DeserializeObject<BluetoothTargetSettings>(settingsJson, new JsonSerializerSettings()
                        {
                            TypeNameHandling = TypeNameHandling.Auto
                        });

                        // Assigning Settings also runs SetDeviceName, so a saved nickname replaces
                        // the advertised name.
                        newDevice.Settings = deviceSettings;
                    }
                    else if (baseDeviceSettings.DeviceType == BluetoothDeviceType.ShotDetector)
                    {
                        var deviceSettings = JsonConvert.DeserializeObject<BluetoothShotDetectorSettings>(settingsJson, new JsonSerializerSettings()
                        {
                            TypeNameHandling = TypeNameHandling.Auto
                        });
                        newDevice.Settings = deviceSettings;
                    }

                    // The id is queued for connection. Only the first device queued during this
                    // view model's life is connected here, and the rest wait for
                    // Bluetooth_DeviceConnected to reach them.
                    if (baseDeviceSettings.AutoReconnect)
                    {
                        if (_AwaitingConnection == null)
                            _AwaitingConnection = new List<Guid>();
                        _AwaitingConnection.Add(newDevice.DeviceId);

                        if (_FirstDevice)
                        {
                            _FirstDevice = false;
                            // ConnectToDevice is awaited on its own thread, so this handler
                            // returns without waiting for the connection.
                            new Thread(new ThreadStart(async () => await _Bluetooth.ConnectToDevice(newDevice.DeviceId))).Start();
                        }
                    }
                }

                OnPropertyChanged(nameof(ShowNoDevicesMessage));
            }
        }

        /// <summary>
        /// Only IsConnected changes are handled. The entry is marked as waiting, and the repository
        /// is asked to connect or disconnect to match the new value. The connected, disconnected
        /// and failed handlers clear the waiting flag when the outcome event arrives.
        /// </summary>
        private async void NewDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var deviceConnection = sender as DeviceConnectionViewModel;
            if (deviceConnection != null)
                if (e.PropertyName == nameof(DeviceConnectionViewModel.IsConnected))
                {
                    deviceConnection.IsWaitingOnConnection = true;
                    //connect or disconnect to device based on its isconnected property
                    if (deviceConnection.IsConnected)
                        await _Bluetooth.ConnectToDevice(deviceConnection.DeviceId);
                    else
                        await _Bluetooth.DisconnectDevice(deviceConnection.DeviceId);

                }
        }
      
        #endregion
    }

  
}

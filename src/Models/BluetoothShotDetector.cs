using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace CalroMex.Models
{
    //The CalteLio Bluetooth shot timer. Every message either way is: code byte, payload (little endian), checksum (inverted sum).
    public class BluetoothShotDetector : BluetoothDevice, INotifyPropertyChanged
    {
        //phone -> timer: 'S' setting id (u8) + value (u32); the ids follow
        const byte kThreshold = 1, kAntiEcho = 2, kParLow = 3, kParHigh = 4, kDelayLow = 5, kDelayHigh = 6, kFlashOnStart = 7;
        //phone -> timer: 'G' start (u32 par ms, 0 = none), 'C' chirp, 'X' expire par now (u8 cancel existing par), 'Z' cancel par,
        //'I' send version and battery, 'L' send last shot, 'R' send disconnected log,
        //'U' firmware begin (u32 length), 'W' firmware data (1-18 bytes), 'Y' firmware end (u32 sum of the bytes)
        //timer -> phone, with payload lengths: shot, last shot, log entry (u16 string, u16 shot, u32 ms since start), start beep (u16 string, u32 device ms),
        //button down (u32 device ms, u32 held ms), button up (u32 device ms, u32 press ms), end of log (u16 entries), battery (u8 percent), firmware version (u16)
        static readonly Dictionary<byte, int> kMessageLengths = new Dictionary<byte, int>
        {
            [(byte)'s'] = 8, [(byte)'l'] = 8, [(byte)'g'] = 8, [(byte)'b'] = 6, [(byte)'d'] = 8, [(byte)'u'] = 8, [(byte)'e'] = 2, [(byte)'p'] = 1, [(byte)'v'] = 2
        };
        /// <summary>
        /// Writes to TX are split into pieces of at most this many bytes.
        /// </summary>
        const int kTxMaxCharacters = 20;
        /// <summary>
        /// An 18-byte 'W' payload plus its code byte and checksum makes exactly 20 bytes, so each
        /// firmware frame fits in one write.
        /// </summary>
        const int kFirmwareChunk = kTxMaxCharacters - 2;
        /// <summary>
        /// A battery report below this percent raises one alert. A report at or above it re-arms
        /// the alert.
        /// </summary>
        const int kLowBatteryPercent = 20;

        /// <summary>
        /// Notifications can split or join frames, so bytes wait here until a whole frame is
        /// present. Access only under its own lock.
        /// </summary>
        private readonly List<byte> _Received = new List<byte>();
        private readonly List<byte[]> _DisconnectedLog = new List<byte[]>();
        private readonly object _SendLock = new object();
        /// <summary>
        /// Tail of the write chain. Every Send is appended here so frames never interleave on TX.
        /// </summary>
        private Task _Sending = Task.CompletedTask;
        private byte[] _LastShotReported;
        private bool _LowBatteryAlerted;
        private int? _FirmwareVersion;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ShotDetectedEventArgs> ShotDetected;
        public event EventHandler<DeviceDetectedShotEventArgs> DeviceDetectedShot;
        public event EventHandler<LastShotAfterReconnectEventArgs> LastShotAfterReconnect;
        public event EventHandler<BluetoothButtonDownEventArgs> ButtonDown;
        public event EventHandler<BluetoothButtonUpEventArgs> ButtonUp;
        public event EventHandler<DisconnectedLogReceivedEventArgs> DisconnectedLogReceived;
        public event EventHandler<BeepDetectedEventArgs> BeepMessageRecieved;
        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgress;

        public BluetoothShotDetector(Guid deviceId, Guid serviceId, ICharacteristic rx, ICharacteristic tx) : base(deviceId, serviceId, rx, tx)
        {
            RX.ValueUpdated += RX_ValueUpdated;
            try
            {
                // Wait blocks the constructor, and a failure arrives wrapped in an
                // AggregateException. Rethrowing means a detector whose updates could not start is
                // never constructed.
                RX.StartUpdatesAsync().Wait();
            }
            catch (Exception ex)
            {
                App.Logger?.Debug("Shot timer updates not started: " + ex.Message);
                throw;
            }
        }

        public TimeSpan AntiEchoTime { get; set; }
        public DateTime StartTime { get; set; }
        public uint ParTimeMilliseconds { get; set; }

        public int? FirmwareVersion
        {
            get { return _FirmwareVersion; }
            private set
            {
                // Repeated version reports raise no PropertyChanged and do not touch the settings.
                if (_FirmwareVersion == value)
                    return;

                _FirmwareVersion = value;
                if (Settings is BluetoothShotDetectorSettings settings)
                    settings.FirmwareVersion = value;
                OnPropertyChanged(nameof(FirmwareVersion));
            }
        }

        #region Commands

        public void SetThreshold(uint threshold) => SendSetting(kThreshold, threshold);
        public void SetAntiEcho(uint milliseconds) => SendSetting(kAntiEcho, milliseconds);
        public void SetParLow(uint milliseconds) => SendSetting(kParLow, milliseconds);
        public void SetParHigh(uint milliseconds) => SendSetting(kParHigh, milliseconds);
        public void SetDelayLow(uint milliseconds) => SendSetting(kDelayLow, milliseconds);
        public void SetDelayHigh(uint milliseconds) => SendSetting(kDelayHigh, milliseconds);
        public void SetFlashOnStart(bool enable) => SendSetting(kFlashOnStart, enable ? 1u : 0u);
        /// <summary>
        /// The current ParTimeMilliseconds is sent, where 0 means no par.
        /// </summary>
        public void Start() => Send('G', UInt32Bytes(ParTimeMilliseconds));
        public void Chirp() => Send('C');
        public void ExpireParNow(bool cancelExistingPar) => Send('X', (byte)(cancelExistingPar ? 1 : 0));
        public void CancelPar() => Send('Z');

        public void GetDisconnectedLog()
        {
            // Cleared before asking so that entries from an earlier request never mix with the new
            // reply.
            ClearDisconnectedLog();
            Send('R');
        }

        public void ClearDisconnectedLog()
        {
            lock (_DisconnectedLog)
                _DisconnectedLog.Clear();
        }

        public IEnumerable<EventArgs> FindEventsInDisconnectedLog()
        {
            lock (_DisconnectedLog)
            {
                // Drops entries whose string and shot numbers (bytes 1-4) match the last 'l'
                // frame, because that shot was already reported. Returns null rather than an empty
                // list when nothing remains.
                var shots = _DisconnectedLog.Where(e => _LastShotReported == null || !e.Skip(1).Take(4).SequenceEqual(_LastShotReported.Skip(1).Take(4))).ToList();
                if (shots.Count == 0)
                    return null;
                return shots.Select(e => new ShotDetectedEventArgs { TimeOfShot = StartTime.AddMilliseconds(UInt32(e, 5)), StringNumber = UInt16(e, 1) }).ToList();
            }
        }

        /// <summary>
        /// The version and battery are always requested. After a reconnect the last shot is
        /// forgotten first so it cannot filter the new log. The sends go out in this order, but
        /// replies are handled whenever they arrive.
        /// </summary>
        internal void RequestStatus(bool reconnected)
        {
            Send('I');
            if (!reconnected)
                return;
            _LastShotReported = null;
            GetDisconnectedLog();
            Send('L');
        }

        public async Task<BluetoothFirmwareUpdateResult> PerformFirmwareUpdate(string firmwareUrl)
        {
            try
            {
                OnFirmwareUpdateProgress(0, "Downloading firmware from " + firmwareUrl);
                byte[] image;
                using (var client = new HttpClient())
                {
                    image = await client.GetByteArrayAsync(firmwareUrl).ConfigureAwait(false);
                }
                // An empty image is refused before anything is sent to the timer.
                if (image.Length == 0)
                    throw new InvalidOperationException("The firmware file is empty.");

                OnFirmwareUpdateProgress(0, "Downloaded " + image.Length + " bytes. Writing them to the shot timer...");
                // Each Send is awaited, so 'U', every 'W' and 'Y' reach TX strictly in order.
                await Send('U', UInt32Bytes((uint)image.Length)).ConfigureAwait(false);
                var reported = 0;
                for (var index = 0; index < image.Length; index += kFirmwareChunk)
                {
                    var length = Math.Min(kFirmwareChunk, image.Length - index);
                    await Send('W', new ArraySegment<byte>(image, index, length).ToArray()).ConfigureAwait(false);
                    // Computed in long because (index + length) * 100 overflows int for images
                    // over about 21 MB.
                    var percent = (int)((long)(index + length) * 100 / image.Length);
                    // Reports at most once per 10% step and never 100 here. With a 1000-byte
                    // image, the chunk ending at 108 reports 10%. A later 23% report sets reported
                    // to 20, so the next report needs 30 or more.
                    if (percent >= reported + 10 && percent < 100)
                    {
                        reported = percent - percent % 10;
                        OnFirmwareUpdateProgress(percent, "Written " + (index + length) + " of " + image.Length + " bytes");
                    }
                }
                // The sum is taken in long and the cast keeps its low 32 bits.
                await Send('Y', UInt32Bytes((uint)image.Sum(b => (long)b))).ConfigureAwait(false);
                OnFirmwareUpdateProgress(100, "Firmware update complete.");
                return new BluetoothFirmwareUpdateResult { Result = true };
            }
            catch (Exception ex)
            {
                // Every failure, including download errors, is returned as a false result with a
                // 0% progress event, never thrown.
                OnFirmwareUpdateProgress(0, "Firmware update failed: " + ex.Message);
                return new BluetoothFirmwareUpdateResult { Result = false, Errors = ex.Message };
            }
        }

        private void SendSetting(byte setting, uint value)
        {
            Send('S', new[] { setting }.Concat(UInt32Bytes(value)).ToArray());
        }

        private Task Send(char command, params byte[] payload)
        {
            // Frame layout: code byte, payload, and a checksum over everything before it.
            var frame = new byte[payload.Length + 2];
            frame[0] = (byte)command;
            Array.Copy(payload, 0, frame, 1, payload.Length);
            frame[frame.Length - 1] = Checksum(frame, frame.Length - 1);
            lock (_SendLock)
            {
                // ContinueWith runs after the previous write ends whether it failed or not, so one
                // failed write does not block later frames. Unwrap makes the returned task finish
                // only when this frame's Write finishes. The lock keeps the chain order equal to
                // the call order.
                return _Sending = _Sending.ContinueWith(_ => Write(frame), TaskScheduler.Default).Unwrap();
            }
        }

        private async Task Write(byte[] frame)
        {
            // This exception reaches only the task returned by Send. Callers that ignore that task
            // never see it.
            if (TX == null || !TX.CanWrite)
                throw new InvalidOperationException("Uart Service not discovered. Unable to send data");

            // Frames longer than 20 bytes go out as consecutive writes. Each write is awaited
            // before the next starts.
            for (var index = 0; index < frame.Length; index += kTxMaxCharacters)
            {
                var chunk = new ArraySegment<byte>(frame, index, Math.Min(kTxMaxCharacters, frame.Length - index)).ToArray();
                if (!await TX.WriteAsync(chunk).ConfigureAwait(false))
                    throw new InvalidOperationException("The shot timer did not accept the data.");
            }
        }

        #endregion

        #region Messages

        private void RX_ValueUpdated(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs e)
        {
            // Falls back to RX.Value when the event carries no characteristic.
            var data = e.Characteristic?.Value ?? RX.Value;
            if (data == null)
                return;

            lock (_Received)
            {
                _Received.AddRange(data);
                // Resync rule: an unknown code byte, or a frame whose checksum fails, drops only
                // its first byte and scanning restarts. A valid frame beginning inside the dropped
                // bytes is therefore still found.
                while (_Received.Count > 0)
                {
                    if (!kMessageLengths.TryGetValue(_Received[0], out var length))
                    {
                        _Received.RemoveAt(0);
                        continue;
                    }
                    // A frame needs code + payload + checksum, so a shot 's' needs 10 bytes. A
                    // partial frame waits for the next notification.
                    if (_Received.Count < length + 2)
                        break;

                    var frame = _Received.GetRange(0, length + 2).ToArray();
                    if (Checksum(frame, length + 1) != frame[length + 1])
                    {
                        _Received.RemoveAt(0);
                        continue;
                    }
                    // The frame is removed before it is handled, so the buffer is already
                    // consistent while HandleMessage runs.
                    _Received.RemoveRange(0, length + 2);
                    HandleMessage(frame);
                }
            }
        }

        private void HandleMessage(byte[] frame)
        {
            switch ((char)frame[0])
            {
                case 's':
                    // The time is the device's milliseconds since start, added to the phone-side
                    // StartTime.
                    var shot = new ShotDetectedEventArgs { TimeOfShot = StartTime.AddMilliseconds(UInt32(frame, 5)), StringNumber = UInt16(frame, 1) };
                    // Handlers run later on the main thread, never on the BLE thread and never
                    // under the _Received lock.
                    Post(() => ShotDetected?.Invoke(this, shot));
                    break;
                case 'l':
                    // Kept so FindEventsInDisconnectedLog can skip this shot.
                    _LastShotReported = frame;
                    // ShotTime is in seconds, so 2345 ms gives 2.345.
                    var lastShot = new LastShotAfterReconnectEventArgs
                    {
                        LastShotMessage = BitConverter.ToString(frame),
                        StringNumber = UInt16(frame, 1),
                        ShotNumber = UInt16(frame, 3),
                        ShotTime = UInt32(frame, 5) / 1000.0
                    };
                    Post(() => LastShotAfterReconnect?.Invoke(this, lastShot));
                    break;
                case 'g':
                    // Entries are only collected here. The 'e' frame raises the event, and its
                    // entry count is not read.
                    lock (_DisconnectedLog)
                        _DisconnectedLog.Add(frame);
                    break;
                case 'e':
                    Post(() => DisconnectedLogReceived?.Invoke(this, new DisconnectedLogReceivedEventArgs()));
                    break;
                case 'b':
                    // The beep time comes from the phone clock at receipt. The device milliseconds
                    // in the frame are not used.
                    var beep = new BeepDetectedEventArgs { StringNumber = UInt16(frame, 1), TimeOfBeep = DateTime.Now };
                    Post(() => BeepMessageRecieved?.Invoke(this, beep));
                    break;
                case 'd':
                    var down = new BluetoothButtonDownEventArgs { DeviceTimeMilliseconds = UInt32(frame, 1), HasBeenDownForMilliseconds = UInt32(frame, 5) };
                    Post(() => ButtonDown?.Invoke(this, down));
                    break;
                case 'u':
                    var up = new BluetoothButtonUpEventArgs { DeviceTimeMilliseconds = UInt32(frame, 1), ButtonPressDurationMilliseconds = UInt32(frame, 5) };
                    Post(() => ButtonUp?.Invoke(this, up));
                    break;
                case 'p':
                    var percent = frame[1];
                    // Runs on the main thread, so _LowBatteryAlerted is only read and written
                    // there. Reports of 19, then 18, alert once. A report of 25 re-arms the alert.
                    Post(() =>
                    {
                        BatteryPercent = percent + "%";
                        OnPropertyChanged(nameof(BatteryPercent));
                        if (percent >= kLowBatteryPercent)
                            _LowBatteryAlerted = false;
                        else if (!_LowBatteryAlerted)
                        {
                            _LowBatteryAlerted = true;
                            OnLowBatteryAlert();
                        }
                    });
                    break;
                case 'v':
                    var version = (int)UInt16(frame, 1);
                    Post(() => FirmwareVersion = version);
                    break;
            }
        }

        #endregion

        #region Helpers

        private static void Post(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);

        /// <summary>
        /// The byte sum wraps and is then inverted. For 'G' with par 0 the frame is 47 00 00 00 00,
        /// and the checksum is ~0x47 = 0xB8.
        /// </summary>
        private static byte Checksum(byte[] data, int length)
        {
            byte sum = 0;
            for (var i = 0; i < length; i++)
                sum += data[i];
            return (byte)~sum;
        }

        /// <summary>
        /// Little endian, so 1000 becomes E8 03 00 00.
        /// </summary>
        private static byte[] UInt32Bytes(uint value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
            return bytes;
        }

        /// <summary>
        /// Throws if fewer than 2 bytes follow the offset. The message length table guarantees them
        /// for handled codes.
        /// </summary>
        private static ushort UInt16(byte[] data, int offset) => BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset));

        private static uint UInt32(byte[] data, int offset) => BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset));

        /// <summary>
        /// Raised on whatever thread calls it. During a firmware update that is a thread-pool
        /// thread because of ConfigureAwait(false).
        /// </summary>
        private void OnFirmwareUpdateProgress(decimal percentComplete, string statusMessage)
        {
            FirmwareUpdateProgress?.Invoke(this, new FirmwareUpdateProgressEventArgs { PercentComplete = percentComplete, StatusMessage = statusMessage });
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

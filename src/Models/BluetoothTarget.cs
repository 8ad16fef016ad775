/*
 * Wraps a Bluetooth target that has an RX and a TX characteristic. The constructor hooks RX
 * notifications and blocks until they start. From then on, each RX update is re-raised as
 * TargetSentInfo with the device id, string and raw bytes. Outgoing state is staged in Settings by
 * the direction, color and sound setters, then sent by SendMessage. Name messages get a trailing
 * CRC byte, and every send is split into 20-byte writes queued on the main thread.
 */
using System;
using Plugin.BLE.Abstractions.Contracts;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Text;
using System.Diagnostics;

namespace CalroMex.Models
{
    public class BluetoothTarget : BluetoothDevice, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<TargetSentInfoEventArgs> TargetSentInfo;

        private BluetoothTargetSettings _Settings;
        public BluetoothTargetSettings Settings
        {
            get { return _Settings; }
            set
            {
                if (value == _Settings) return;

                _Settings = value;
                OnPropertyChanged("Settings");
            }
        }

        /// <summary>
        /// The handler is attached before updates start, so no early notification is lost. Wait
        /// blocks the constructor until StartUpdatesAsync completes, and a failure there surfaces
        /// from the constructor as an AggregateException.
        /// </summary>
        public BluetoothTarget(Guid deviceId, Guid serviceId, ICharacteristic rx, ICharacteristic tx) : base(deviceId, serviceId, rx, tx)
        {
            this._Settings = new BluetoothTargetSettings();
            this.RX.ValueUpdated += RX_ValueUpdated;
            StartRxUpdates().Wait();
        }

        private async Task StartRxUpdates()
        {
            try
            {
                await this.RX.StartUpdatesAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the string and bytes back from the RX characteristic itself, not from the event
        /// arguments.
        /// </summary>
        private void RX_ValueUpdated(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs e)
        {
            OnTargetSentInfo(this.RX.StringValue, this.RX.Value);
        }

        protected void OnTargetSentInfo(string stringValue, byte[] rawValue)
        {
            var handler = TargetSentInfo;
            if (handler != null)
                handler(this, new TargetSentInfoEventArgs { DeviceId = DeviceId, StringValue = stringValue, RawValue = rawValue });
        }

        /// <summary>
        /// Direction is set to the side opposite the message name: ShowLeft gives "Right",
        /// ShowRight gives "Left" and ShowCenter gives "Center". Any other message leaves Direction
        /// unchanged, and nothing is transmitted until SendMessage.
        /// </summary>
        public void SetTargetDirection(TargetMessage message)
        {
            switch (message)
            {
                case (TargetMessage.ShowLeft):
                    {
                        Settings.Direction = "Right";
                        break;
                    }
                case (TargetMessage.ShowCenter):
                    {
                        Settings.Direction = "Center";
                        break;
                    }

                case (TargetMessage.ShowRight):
                    {
                        Settings.Direction = "Left";
                        break;
                    }
            }
        }

        /// <summary>
        /// Blocks the caller for 26 ms, then sends Settings.CompleteMessage as it stands, without
        /// the CRC byte that name messages get.
        /// </summary>
        public void SendMessage()
        {
            Task.Delay(26).Wait();
            var data = Settings.CompleteMessage;
            App.Logger.Debug($"Messages sent:\n{Settings.ToString()}");
            SendData(data);
        }

        public void SendTargetNameMessage(string name)
        {
            SendDataWithCRC(name);
        }

        /// <summary>
        /// Only stores the color channels in Settings; they reach the target with the next
        /// SendMessage, as does SetSound's message.
        /// </summary>
        public void SetColor(byte red, byte green, byte blue)
        {
            this.Settings.R = red;
            this.Settings.G = green;
            this.Settings.B = blue;
        }

        public void SetSound(string message)
        {
            this.Settings.BeepMessage = message;
        }

        /// <summary>
        /// Every chunk is a full 20 bytes. For example, 45 bytes go out as chunks starting at 0, 20
        /// and 40, and the last one holds 5 data bytes followed by 15 zero bytes. Writes are queued
        /// on the main thread and not awaited, so this returns before they finish.
        /// </summary>
        protected void SendData(byte[] data)
        {
            if (TX != null && TX.CanWrite)
            {
                //spit data into chunks of 20 bytes and write to characteristic

                var index = 0;
                while (index < data.Length)
                {
                    var chunk = new byte[kTxMaxCharacters];
                    Array.Copy(data, index, chunk, 0, Math.Min(kTxMaxCharacters, data.Length - index));
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await TX.WriteAsync(chunk));

                    index += kTxMaxCharacters;
                }
            }
            else
            {
                App.Logger.Debug("Uart Service not discovered. Unable to send data");
            }
        }

        protected void SendDataWithCRC(string text)
        {
            var data = UTF8Encoding.UTF8.GetBytes(text);
            this.SendDataWithCRC(data);
            App.Logger.Debug($"Send to UART: {text}");
        }

        /// <summary>
        /// The check byte is the byte sum of the data, wrapping at 256, then bit-inverted. For
        /// example, 0x41 and 0x42 sum to 0x83, and ~0x83 gives 0x7C, which is appended after the
        /// data.
        /// </summary>
        protected void SendDataWithCRC(byte[] data)
        {
            //generate CRC
            byte CRC = 0;
            foreach (byte element in data)
            {
                CRC += element;
            }

            CRC = (byte)~CRC;

            //copy data with CRC to new byte[]
            var newBytes = new byte[data.Length + 1];
            Array.Copy(data, 0, newBytes, 0, data.Length);
            newBytes[data.Length] = CRC;
            App.Logger.Debug($"Send to UART: {BitConverter.ToString(newBytes)}");
            this.SendData(newBytes);
        }

        #region INotifyPropertyChanged Helpers

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Size of each characteristic write in SendData.
        /// </summary>
        static readonly int kTxMaxCharacters = 20;

        #endregion INotifyPropertyChanged Helpers
    }
}

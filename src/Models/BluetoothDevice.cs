/*
 * Base for a connected device that keeps the device and service identifiers and the two
 * characteristics passed in, along with its settings and a battery reading that only derived types
 * can write. Derived types call OnLowBatteryAlert to raise LowBatteryAlert to subscribers.
 */
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Reactive.Linq;

namespace CalroMex.Models
{
    public abstract class BluetoothDevice
    {
        public event EventHandler<EventArgs> LowBatteryAlert;

        public BluetoothDevice(Guid deviceId, Guid serviceId, ICharacteristic rX, ICharacteristic tX)
        {
            DeviceId = deviceId;
            ServiceId = serviceId;
            RX = rX;
            TX = tX;
        }

        public Guid DeviceId { get; set; }
        public Guid ServiceId { get; set; }
        public ICharacteristic RX { get; set; }
        public ICharacteristic TX { get; set; }

        public BluetoothDeviceSettings Settings { get; set; }
        /// <summary>
        /// The protected setter leaves derived types as the only writers of this value.
        /// </summary>
        public string BatteryPercent { get; protected set; }

        protected void OnLowBatteryAlert()
        {
            // If no handler is attached, the alert is silently dropped.
            LowBatteryAlert?.Invoke(this, new EventArgs());
        }
    }
}

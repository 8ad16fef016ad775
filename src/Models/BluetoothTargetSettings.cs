/*
 * Holds the settings for a Bluetooth target device and turns them into one byte message: a servo
 * angle, an RGB LED colour and a beep command. Every setter that feeds the message also raises a
 * change notice for CompleteMessage, so a bound view can read it again. Reading CompleteMessage
 * first runs SetDirectionAngle, which copies Right, Left or Center into Angle according to
 * Direction. It then builds three segments (beep, LED, servo) and appends a checksum byte to each
 * through GetCheckSum.
 */
using System;
using System.Linq;
using System.Text;

namespace CalroMex.Models
{
    public class BluetoothTargetSettings : BluetoothDeviceSettings
    {
        byte _R;
        byte _G;
        byte _B;
        byte _Angle;
        string _DirectionMessage;
        string _Direction;
        byte _Right;
        byte _Left;
        byte _Center;
        string _BeepMessage;

        public byte R
        {
            get { return _R; }
            set
            {
                if (_R == value)
                    return;
                _R = value;
                OnPropertyChanged(nameof(CompleteMessage));
                OnPropertyChanged();
            }
        }
        public byte G
        {
            get { return _G; }
            set
            {
                if (_G == value)
                    return;
                _G = value;
                OnPropertyChanged(nameof(CompleteMessage));
                OnPropertyChanged();
            }
        }
        public byte B
        {
            get { return _B; }
            set
            {
                if (_B == value)
                    return;
                _B = value;
                OnPropertyChanged(nameof(CompleteMessage));
                OnPropertyChanged();
            }
        }
        public byte Angle
        {
            get { return _Angle; }
            set
            {
                if (_Angle == value)
                    return;
                _Angle = value;
                OnPropertyChanged(nameof(CompleteMessage));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stored and notified; CompleteMessage never reads it, so its setter raises no
        /// CompleteMessage notice.
        /// </summary>
        public string DirectionMessage
        {
            set
            {
                if (string.Equals(_DirectionMessage, value))
                    return;
                _DirectionMessage = value;
                OnPropertyChanged();
            }
            get { return _DirectionMessage; }
        }

        /// <summary>
        /// Only the exact, case-sensitive values "Right", "Left" and "Center" affect Angle, and
        /// only when SetDirectionAngle runs; any other value, null included, leaves Angle as it is.
        /// </summary>
        public string Direction
        {
            set
            {
                if (string.Equals(_Direction, value))
                    return;
                _Direction = value;
                OnPropertyChanged(nameof(CompleteMessage));
                OnPropertyChanged();
            }
            get { return _Direction; }
        }

        /// <summary>
        /// Sent as its UTF-8 bytes at the head of CompleteMessage; it must not be null when
        /// CompleteMessage is read, because Encoding.GetBytes throws on a null string.
        /// </summary>
        public string BeepMessage
        {
            set
            {
                if (string.Equals(_BeepMessage, value))
                    return;
                _BeepMessage = value;
                OnPropertyChanged(nameof(CompleteMessage));
                OnPropertyChanged();
            }
            get { return _BeepMessage; }
        }

        public byte Right
        {
            set
            {
                if (_Right == value)
                    return;
                _Right = value;
                OnPropertyChanged(nameof(CompleteMessage));
                OnPropertyChanged();
            }
            get { return _Right; }
        }

        public byte Left
        {
            set
            {
                if (_Left == value)
                    return;
                _Left = value;
                OnPropertyChanged(nameof(CompleteMessage));
                OnPropertyChanged();
            }
            get { return _Left; }
        }

        public byte Center
        {
            set
            {
                if (_Center == value)
                    return;
                _Center = value;
                OnPropertyChanged(nameof(CompleteMessage));
                OnPropertyChanged();
            }
            get { return _Center; }
        }

        /// <summary>
        /// Direction stays null here, so Angle keeps 1 until Direction names one of the three
        /// positions; Right, Center and Left hold the values copied into Angle at that point.
        /// </summary>
        public BluetoothTargetSettings():base()
        {
            Angle = 1;
            BeepMessage = "!B00";
            R = 0;
            G = 0;
            B = 0;
            Right = 10;
            Center = 70;
            Left = 130;
        }

        /// <summary>
        /// Constructs a Byte Array of the set of settings to send to set a BLE CalroMex.
        /// </summary>
        public byte[] CompleteMessage
        {
            get {
                // Runs first so that the servo segment carries the value for the current
                // Direction; if this changes Angle, the Angle setter raises notices for Angle and
                // CompleteMessage while this getter is still running.
                SetDirectionAngle();
                var servoMessage = Encoding.UTF8.GetBytes("S");
                // The servo segment is the byte for 'S' followed by Angle, e.g. Angle 10 gives
                // {83, 10} before its checksum.
                servoMessage = servoMessage.Concat(new byte[] { Angle }).ToArray();
                var disalignmentBeepMessage = Encoding.UTF8.GetBytes(BeepMessage);
                var ledMessage = Encoding.UTF8.GetBytes("C");
                // The LED segment is 'C' followed by R, G and B, four bytes before the checksum.
                ledMessage = ledMessage.Concat(new byte[] { R, G, B }).ToArray();

                // Segments go out in the order beep, LED, servo, each with its own checksum; with
                // the default colour and angle and a four-byte beep string the result is 5 + 5 + 3
                // = 13 bytes.
                return (GetCheckSum(disalignmentBeepMessage).Concat(GetCheckSum(ledMessage)).Concat(GetCheckSum(servoMessage))).ToArray();
            }
        }

        public override BluetoothDeviceType DeviceType => BluetoothDeviceType.Target;

        public override string ToString()
        {
            // Reports Angle as stored, without calling SetDirectionAngle, so it can lag a
            // Direction change until CompleteMessage is read.
            return "Servo set to: " + Angle + "\nLED set to: " + R + "," + G + "," + B + "\nBeep set to: " + BeepMessage;
        }

        public void SetDirectionAngle()
        {
            if (Direction == "Right")
            {
                Angle = Right;
            }
            else if (Direction == "Left")
            {
                Angle = Left;
            }
            else if (Direction == "Center")
            {
                Angle = Center;
            }
        }

        /// <summary>
        /// Sums the bytes modulo 256, since byte addition wraps in the default unchecked context,
        /// then inverts every bit and returns a copy of the message with that byte appended. For
        /// {83, 10} the sum is 93 and ~93 is 162, giving {83, 10, 162}. An empty message yields the
        /// single byte 255.
        /// </summary>
        private byte[] GetCheckSum(byte[] message)
        {
            byte sum = 0;

            foreach(var value in message)
            {
                sum += value;
            }

            sum = (byte)~sum;

            var results = new byte[message.Length + 1];
            Array.Copy(message, results, message.Length);
            results[message.Length] = sum;

            return results;
        }
    }
}

/*
 * Reports a firmware update outcome as a success flag and error text.
 */
namespace CalroMex.Models
{
    public class BluetoothFirmwareUpdateResult
    {
        public bool Result { get; set; }
        public string Errors { get; set; }
    }
}

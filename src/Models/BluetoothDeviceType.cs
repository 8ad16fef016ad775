namespace CalroMex.Models
{
    /// <summary>
    /// The two kinds of Bluetooth device the app distinguishes.
    /// </summary>
    public enum BluetoothDeviceType
    {
        ShotDetector,
        Target
    }
}

using Android.App;
using Android.Bluetooth;
using CalroMex.Services;

namespace CalroMex.Droid
{
    public class BluetoothManagement : IBluetoothManager
    {
        BluetoothManager _manager;

        public BluetoothManagement()
        {
            // The system Bluetooth service is looked up once and kept for the object's lifetime.
            _manager = (BluetoothManager)Application.Context.GetSystemService(Android.Content.Context.BluetoothService);
        }

        /// <summary>
        /// Returns whether the phone Bluetooth adapter is connected and ready to go.
        /// </summary>
        public bool IsAdapterEnabled
        {
            get
            {
                return _manager.Adapter.IsEnabled;
            }
        }

        public void EnableAdapter()
        {
            // Enabling only starts asynchronously, so IsAdapterEnabled can still read false right
            // after this call.
            _manager.Adapter.Enable();
        }
    }
}

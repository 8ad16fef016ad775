namespace CalroMex.Services
{
    public interface IBluetoothManager
    {
        bool IsAdapterEnabled { get; }
        void EnableAdapter();
    }
}

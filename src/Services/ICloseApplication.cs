namespace CalroMex.Services
{
    public interface ICloseApplication
    {
        void CloseApplication();
    }
}

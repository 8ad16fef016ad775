namespace CalroMex.Services
{
    public interface IScreenshotManager
    {
        byte[] CaptureAsync();
    }
}

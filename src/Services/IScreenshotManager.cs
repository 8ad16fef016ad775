namespace CalroMex.Services
{
    /// <summary>
    /// Platform service that captures the current screen as bytes for sharing.
    /// </summary>
    public interface IScreenshotManager
    {
        byte[] Capture();
    }
}

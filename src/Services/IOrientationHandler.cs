namespace CalroMex.Services
{
    public interface IOrientationHandler
    {
        void ForcePortrait();
        void UnlockOrientation();
    }
}

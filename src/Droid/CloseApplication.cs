/*
 * Closes the app by stopping the timer service, killing its own process and then calling
 * Environment.Exit(0).
 */
using Android.App;
using Android.OS;
using CalroMex.Services;

namespace CalroMex.Droid
{
    public class CloseApplication : ICloseApplication
    {
        void ICloseApplication.CloseApplication()
        {
            ((MainActivity)MainActivity.MainContext).StopTimerService();

            Process.KillProcess(Process.MyPid());

            System.Environment.Exit(0);
        }
    }
}

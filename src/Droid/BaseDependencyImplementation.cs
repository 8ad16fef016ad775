using Android.App;

namespace CalroMex.Droid
{
    /// <summary>
    /// Base class for dependency implementations.  Gives the implementations access to
    /// the current activity.
    /// </summary>
    public class BaseDependencyImplementation
    {
        public Activity GetActivity()
        {
            // Throws InvalidCastException if Forms.Context is not an Activity.
            return (Activity)Xamarin.Forms.Forms.Context;
        }
    }
}

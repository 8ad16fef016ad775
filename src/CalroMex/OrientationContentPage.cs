using System;
using Xamarin.Forms;

namespace CalroMex
{
    public class OrientationContentPage : ContentPage
    {
        public static event EventHandler<PageOrientationEventArgs> OnOrientationChanged;

        public static void RaiseOrientationChanged(PageOrientationEventArgs.PageOrientation orientation)
        {
            OnOrientationChanged?.Invoke(null, new PageOrientationEventArgs { Orientation = orientation });
        }
    }

    public class PageOrientationEventArgs : EventArgs
    {
        public enum PageOrientation
        {
            Horizontal,
            Vertical
        }

        public PageOrientation Orientation { get; set; }
    }
}

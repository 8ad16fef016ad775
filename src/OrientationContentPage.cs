using System;
using Xamarin.Forms;

namespace CalroMex
{
    public class OrientationContentPage : ContentPage
    {
        private PageOrientationEventArgs.PageOrientation? _Orientation;

        public static event EventHandler<PageOrientationEventArgs> OnOrientationChanged;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A square size counts as Vertical.
            var orientation = width > height ? PageOrientationEventArgs.PageOrientation.Horizontal : PageOrientationEventArgs.PageOrientation.Vertical;
            // The first allocation only records the orientation. The static event fires only when
            // a later allocation changes it.
            if (_Orientation != null && orientation != _Orientation)
            {
                OnOrientationChanged?.Invoke(this, new PageOrientationEventArgs { Orientation = orientation });
            }
            _Orientation = orientation;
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

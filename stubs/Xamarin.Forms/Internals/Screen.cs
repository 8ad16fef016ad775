// Stand-in for Xamarin.Forms (Xamarin.Forms.Internals): the phone screen size given to shown pages (rotate by setting a new size). Not the real package.
using System.Collections.Generic;

namespace Xamarin.Forms.Internals
{
    public static class Screen
    {
        static Size _size = new Size(360, 640);

        public static Size Size => _size;

        public static void SetSize(double width, double height)
        {
            _size = new Size(width, height);
            var app = Application.Current;
            if (app == null)
                return;
            var roots = new List<Page> { app.MainPage };
            roots.AddRange(app.ModalPages);
            foreach (var page in roots)
                LayoutShown(page);
        }

        static void LayoutShown(Page page)
        {
            if (page == null || !page.HasAppeared)
                return;
            page.Layout(new Rectangle(0, 0, _size.Width, _size.Height));
            foreach (var child in page.VisibleChildPages())
                LayoutShown(child);
        }
    }
}

using System.IO;
using Android.App;
using Android.Graphics;
using CalroMex.Services;

namespace CalroMex.Droid
{
    public class ScreenshotManager : IScreenshotManager
    {
        public byte[] Capture()
        {
            var view = ((Activity)MainActivity.MainContext).Window.DecorView;
            var bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
            view.Draw(new Canvas(bitmap));

            var stream = new MemoryStream();
            // PNG is lossless, so the quality value of 100 has no effect on the output.
            bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            return stream.ToArray();
        }
    }
}

using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using CalroMex.Services;
using Xamarin.Forms;

namespace CalroMex.Droid
{
    public class ShareManager : IShareManager
    {
        public Task ShareUrlAsync(string title, string url)
        {
            var intent = new Intent(Intent.ActionSend).SetType("text/plain");
            intent.PutExtra(Intent.ExtraSubject, title);
            intent.PutExtra(Intent.ExtraText, url);
            MainActivity.MainContext.StartActivity(Intent.CreateChooser(intent, title));
            return Task.CompletedTask;
        }

        public async Task ShareScreenAsync(string title, string message, ImageSource image)
        {
            // Starts as plain text and switches to image/png below only for a StreamImageSource;
            // any other image source shares the text alone.
            var intent = new Intent(Intent.ActionSend).SetType("text/plain");
            if (image is StreamImageSource streamSource)
            {
                // The file name is fixed, so each share overwrites the screenshot written by the
                // previous one.
                var path = Path.Combine(Path.GetTempPath(), "CalteLioScreenshot.png");
                using (var source = await streamSource.Stream(CancellationToken.None))
                using (var file = File.Create(path))
                {
                    await source.CopyToAsync(file);
                }
                intent.SetType("image/png").PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse("file://" + path));
            }

            intent.PutExtra(Intent.ExtraSubject, title);
            intent.PutExtra(Intent.ExtraText, message);
            MainActivity.MainContext.StartActivity(Intent.CreateChooser(intent, title));
        }
    }
}

// Stand-in for Plugin.Media: a camera that saves a blank placeholder picture (a 1x1 grey JPEG) under the
// data folder (env CALROMEX_DATA, default ~/.calromex). Not the real package.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PlaceholderCamera();

        private sealed class PlaceholderCamera : IMedia
        {
            private static readonly object _Lock = new object();

            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;

            public Task<bool> Initialize() => Task.FromResult(true);

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var data = Environment.GetEnvironmentVariable("CALROMEX_DATA");
                if (string.IsNullOrEmpty(data))
                {
                    data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".calromex");
                }
                var folder = Path.Combine(data, "Pictures");
                Directory.CreateDirectory(folder);
                string path;
                lock (_Lock)
                {
                    var stem = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                    path = stem + ".jpg";
                    for (var i = 1; File.Exists(path); i++)
                    {
                        path = stem + "_" + i + ".jpg";
                    }
                    File.WriteAllBytes(path, BlankJpeg());
                }
                Console.WriteLine("camera: " + path);
                return Task.FromResult(new MediaFile(path, () => File.OpenRead(path)));
            }

            private static byte[] BlankJpeg()
            {
                var b = new System.Collections.Generic.List<byte> { 0xFF, 0xD8, 0xFF, 0xDB, 0, 0x43, 0 };
                b.AddRange(new byte[64]);
                for (var i = 7; i < 71; i++)
                {
                    b[i] = 1;
                }
                b.AddRange(new byte[] { 0xFF, 0xC0, 0, 0x0B, 8, 0, 1, 0, 1, 1, 1, 0x11, 0 });
                foreach (var table in new byte[] { 0x00, 0x10 })
                {
                    b.AddRange(new byte[] { 0xFF, 0xC4, 0, 0x14, table, 1 });
                    b.AddRange(new byte[16]);
                }
                b.AddRange(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0, 0, 0x3F, 0, 0x3F, 0xFF, 0xD9 });
                return b.ToArray();
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CustomPhotoSize { get; set; } = 100;
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public sealed class MediaFile : IDisposable
    {
        private Func<Stream> _StreamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            _StreamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            if (_StreamGetter == null)
            {
                throw new ObjectDisposedException(nameof(MediaFile));
            }
            return _StreamGetter();
        }

        public void Dispose()
        {
            _StreamGetter = null;
        }
    }
}

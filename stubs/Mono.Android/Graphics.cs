// Stand-in for Mono.Android (Android.Graphics, Android.Views.Window): the activity's window with its root view, and
// bitmaps with a canvas. Nothing is drawn (no renderer is rebuilt): a bitmap stays blank (transparent) at its size,
// but compresses to a real PNG. Not the real package.
using System;
using System.IO;
using System.IO.Compression;
using Android.Content;

namespace Android.Views
{
    public class Window
    {
        internal Window(Context context)
        {
            DecorView = new View(context);
        }

        public View DecorView { get; }
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + Width * 4];
                for (int y = 0; y < Height; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }
            var header = new byte[13];
            WriteInt(header, 0, Width);
            WriteInt(header, 4, Height);
            header[8] = 8;
            header[9] = 6;
            stream.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            WriteChunk(stream, "IHDR", header);
            WriteChunk(stream, "IDAT", pixels.ToArray());
            WriteChunk(stream, "IEND", new byte[0]);
            return true;
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Buffer.BlockCopy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < chunk.Length - 4; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteInt(chunk, chunk.Length - 4, (int)~crc);
            png.Write(chunk, 0, chunk.Length);
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Png = new CompressFormat();
        }
    }

    public class Canvas
    {
        public Canvas(Bitmap bitmap)
        {
        }
    }
}

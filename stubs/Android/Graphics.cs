// Stand-in for Android (Mono.Android; the .NET Android workload can't be had here): colours, bitmaps, drawables, media.
using System;
using System.IO;
using System.Text;
using Android.Content;

namespace Android.Graphics
{
    // An opaque colour (ARGB).
    public readonly struct Color
    {
        public Color(int r, int g, int b) => Argb = unchecked((int)0xff000000) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);

        private int Argb { get; }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Blue => new Color(0, 0, 255);
    }

    // Its size only (nothing reads the pixels here).
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// Does nothing here, so the bitmap can still be used afterwards; on Android a recycled
        /// bitmap can no longer be drawn or read.
        /// </summary>
        public void Recycle() { }

        // Same instance when the size does not change, as on Android.
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => src.Width == dstWidth && src.Height == dstHeight ? src : new Bitmap(dstWidth, dstHeight);
    }

    // The size comes from the image header (0 x 0 when not a PNG or JPEG).
    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            // Out-of-range offset or length gives null here, where Android throws an index
            // exception; data that is not a PNG or JPEG still gives a 0 x 0 bitmap, where Android
            // returns null.
            if (data == null || length <= 0 || offset < 0 || offset + length > data.Length) return null;
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            var (width, height) = ImageSize(bytes);
            return new Bitmap(width, height);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            if (string.IsNullOrEmpty(pathName) || !File.Exists(pathName)) return null;
            var bytes = File.ReadAllBytes(pathName);
            return DecodeByteArray(bytes, 0, bytes.Length);
        }

        private static (int Width, int Height) ImageSize(byte[] b)
        {
            int Be16(int i) => (b[i] << 8) | b[i + 1];
            int Be32(int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return (Be32(16), Be32(20));
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    var marker = b[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return (Be16(i + 7), Be16(i + 5));
                    i += 2 + Be16(i + 2);
                }
            }
            return (0, 0);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) => Color = color;

        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) => Bitmap = bitmap;

        public Bitmap Bitmap { get; }
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind
    {
        MicroKind = 3
    }

    public sealed class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";

        public static class Panel
        {
            public const string ActionInternetConnectivity = "android.settings.panel.action.INTERNET_CONNECTIVITY";
        }
    }
}

namespace Android.Media
{
    using Android.Graphics;
    using Android.Provider;

    public static class ThumbnailUtils
    {
        // A blank bitmap of the micro thumbnail size (96 x 96) when the file exists, else null.
        public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind)
            => File.Exists(filePath) ? new Bitmap(96, 96) : null;
    }

    public enum MetadataKey
    {
        Duration = 9
    }

    // Duration (milliseconds, as a string) read from the MP4 movie header; "0" when the file has none.
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        private string _path;

        /// <summary>
        /// Only the URI's path is kept and the context is ignored, so a content URI is not resolved
        /// through a content resolver as Android would.
        /// </summary>
        public void SetDataSource(Context context, Android.Net.Uri uri) => _path = uri.Path;

        public void Release() => _path = null;

        // Only Duration is asked for.
        public string ExtractMetadata(MetadataKey keyCode)
        {
            if (_path == null) throw new InvalidOperationException("SetDataSource was not called");
            if (!File.Exists(_path)) throw new ArgumentException($"No file at {_path}");
            // A file with no movie header gives "0" here, where Android returns null for metadata
            // it cannot find.
            return (Mp4DurationMs(_path) ?? 0).ToString();
        }

        private static long? Mp4DurationMs(string path)
        {
            try
            {
                using var stream = File.OpenRead(path);
                using var reader = new BinaryReader(stream);
                return FindMvhd(reader, stream.Length);
            }
            catch (Exception e) when (e is IOException || e is EndOfStreamException)
            {
                return null;
            }
        }

        private static long? FindMvhd(BinaryReader r, long end)
        {
            var s = r.BaseStream;
            while (s.Position + 8 <= end)
            {
                var start = s.Position;
                long size = ReadBe(r, 4);
                var type = Encoding.ASCII.GetString(r.ReadBytes(4));
                if (size == 1) size = ReadBe(r, 8);
                else if (size == 0) size = end - start;
                if (size < 8) return null;
                if (type == "moov") return FindMvhd(r, start + size);
                if (type == "mvhd")
                {
                    var version = r.ReadByte();
                    r.ReadBytes(3);
                    r.ReadBytes(version == 1 ? 16 : 8);
                    var timescale = ReadBe(r, 4);
                    var duration = ReadBe(r, version == 1 ? 8 : 4);
                    return timescale == 0 ? null : duration * 1000 / timescale;
                }
                s.Position = start + size;
            }
            return null;
        }

        private static long ReadBe(BinaryReader r, int count)
        {
            long value = 0;
            foreach (var b in r.ReadBytes(count)) value = (value << 8) | b;
            return value;
        }
    }
}

// Stand-in for Android (Mono.Android; the .NET Android workload can't be had here): colours, bitmaps, drawables, media.
using System;
using System.IO;
using System.Text;
using Android.Content;

namespace Android.Graphics
{
    public readonly struct Color : IEquatable<Color>
    {
        public Color(int argb) => Argb = argb;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(int r, int g, int b, int a) => Argb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);

        private int Argb { get; }

        public byte A => (byte)(Argb >> 24);
        public byte R => (byte)(Argb >> 16);
        public byte G => (byte)(Argb >> 8);
        public byte B => (byte)Argb;

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Blue => new Color(0, 0, 255);

        public int ToArgb() => Argb;

        // "#RRGGBB" or "#AARRGGBB".
        public static Color ParseColor(string colorString)
        {
            var hex = colorString?.Trim().TrimStart('#');
            if (hex == null || (hex.Length != 6 && hex.Length != 8)
                || !int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out var value))
                throw new ArgumentException($"Unknown color: {colorString}", nameof(colorString));
            return new Color(hex.Length == 6 ? unchecked((int)0xff000000) | value : value);
        }

        public static implicit operator int(Color color) => color.Argb;

        public bool Equals(Color other) => Argb == other.Argb;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => Argb;
        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);
        public override string ToString() => $"#{(uint)Argb:X8}";
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly byte[] _encoded;

        internal Bitmap(int width, int height, byte[] encoded)
        {
            Width = width;
            Height = height;
            _encoded = encoded ?? Array.Empty<byte>();
        }

        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }

        public void Recycle() => IsRecycled = true;


        // Same instance when the size does not change, as on Android.
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => src.Width == dstWidth && src.Height == dstHeight ? src : new Bitmap(dstWidth, dstHeight, src._encoded);

        public sealed class Config : Java.Lang.Object
        {
            private Config() { }

        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat() { }

        }
    }

    // Keeps the bytes; the size comes from the image header (0 x 0 when not a PNG, JPEG, GIF or BMP).
    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || length <= 0 || offset < 0 || offset + length > data.Length) return null;
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            var (width, height) = ImageSize(bytes);
            return new Bitmap(width, height, bytes);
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
            int Le16(int i) => b[i] | (b[i + 1] << 8);
            int Le32(int i) => b[i] | (b[i + 1] << 8) | (b[i + 2] << 16) | (b[i + 3] << 24);

            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return (Be32(16), Be32(20));
            if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F') return (Le16(6), Le16(8));
            if (b.Length >= 26 && b[0] == 'B' && b[1] == 'M') return (Le32(18), Math.Abs(Le32(22)));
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
        // A blank bitmap of the thumbnail size (96 x 96 micro, 512 x 384 mini) when the file exists, else null.
        public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return null;
            return kind == ThumbnailKind.MicroKind ? new Bitmap(96, 96, null) : new Bitmap(512, 384, null);
        }
    }

    public enum MetadataKey
    {
        Duration = 9
    }

    // Duration (milliseconds, as a string) read from the MP4 movie header; "0" when the file has none.
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        private string _path;

        public void SetDataSource(string path) => _path = path;

        public void SetDataSource(Context context, Android.Net.Uri uri) => _path = uri?.Path ?? uri?.ToString();

        public string ExtractMetadata(MetadataKey keyCode)
        {
            if (_path == null) throw new InvalidOperationException("SetDataSource was not called");
            if (!File.Exists(_path)) throw new ArgumentException($"No file at {_path}");
            return keyCode == MetadataKey.Duration ? (Mp4DurationMs(_path) ?? 0).ToString() : null;
        }

        public void Release() { }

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

// Stand-in for Mono.Android's Android.Graphics and Android.Media: images decoded, scaled, rotated
// and encoded with SkiaSharp, and EXIF orientation read from the image.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Pixels { get; private set; }

        internal Bitmap(SKBitmap pixels) { Pixels = pixels; }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        public enum CompressFormat
        {
            Jpeg,
            Png
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            var encoding = format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            using (var data = SKImage.FromBitmap(Pixels).Encode(encoding, quality))
                data.SaveTo(stream);
            return Task.FromResult(true);
        }

        public void Recycle()
        {
            Pixels?.Dispose();
            Pixels = null;
        }

        /// <summary>
        /// Only the matrix's rotation is applied and filter is ignored; Android applies the whole
        /// matrix.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix matrix, bool filter)
        {
            var degrees = ((int)matrix.Rotation % 360 + 360) % 360;
            var turned = degrees == 90 || degrees == 270;
            var result = new SKBitmap(turned ? height : width, turned ? width : height);
            using (var canvas = new SKCanvas(result))
            {
                canvas.Translate(result.Width / 2f, result.Height / 2f);
                canvas.RotateDegrees(degrees);
                canvas.Translate(-width / 2f, -height / 2f);
                canvas.DrawBitmap(source.Pixels, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height));
            }
            return new Bitmap(result);
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal float Rotation { get; private set; }

        public bool PostRotate(float degrees)
        {
            Rotation += degrees;
            return true;
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Task<Bitmap> DecodeStreamAsync(Stream stream, Rect outPadding, Options options)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            return Task.FromResult(Decode(data.ToArray(), options));
        }

        public static Task<Bitmap> DecodeFileAsync(string path, Options options) =>
            Task.FromResult(File.Exists(path) ? Decode(File.ReadAllBytes(path), options) : null);

        /// <summary>
        /// Bounds only, or the pixels shrunk by the sample size; null when it is not an image.
        /// </summary>
        static Bitmap Decode(byte[] bytes, Options options)
        {
            using (var codec = SKCodec.Create(new MemoryStream(bytes)))
            {
                if (codec == null)
                    return null;
                options.OutWidth = codec.Info.Width;
                options.OutHeight = codec.Info.Height;
                if (options.InJustDecodeBounds)
                    return null;
                var pixels = SKBitmap.Decode(codec);
                // Any sample size divides the sides here, where Android's decoder rounds it down
                // to a power of two.
                var sample = Math.Max(1, options.InSampleSize);
                if (sample == 1)
                    return new Bitmap(pixels);
                var smaller = pixels.Resize(new SKImageInfo(Math.Max(1, pixels.Width / sample), Math.Max(1, pixels.Height / sample)), SKFilterQuality.Medium);
                pixels.Dispose();
                return new Bitmap(smaller);
            }
        }
    }
}

namespace Android.Media
{
    /// <summary>
    /// EXIF orientation values.
    /// </summary>
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        readonly int _orientation;

        public ExifInterface(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            _orientation = ReadOrientation(data.ToArray());
        }

        public ExifInterface(string fileName)
        {
            _orientation = File.Exists(fileName) ? ReadOrientation(File.ReadAllBytes(fileName)) : 0;
        }

        public int GetAttributeInt(string tag, int defaultValue) =>
            tag == TagOrientation && _orientation > 0 ? _orientation : defaultValue;

        /// <summary>
        /// The codec reports the EXIF orientation as the image's origin, numbered as EXIF numbers it.
        /// </summary>
        static int ReadOrientation(byte[] bytes)
        {
            using (var codec = SKCodec.Create(new MemoryStream(bytes)))
                return codec == null ? 0 : (int)codec.EncodedOrigin;
        }
    }

    public enum RingtoneType
    {
        Notification = 2
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

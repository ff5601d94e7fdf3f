// Stand-in for Android.Graphics: Bitmap, BitmapFactory and Matrix hand on to SkiaSharp, which really
// decodes, rotates, scales and encodes the pictures.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        internal SKBitmap Pixels;
        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        /// <summary>As Android: the matrix maps the source rectangle, and the result is the bounds of that mapping.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // Always draws into a new bitmap; Android returns the source itself when it is
            // immutable, the rectangle covers it whole and the matrix is the identity.
            var bounds = m.Value.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(result))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(m.Value);
                var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
                canvas.DrawBitmap(source.Pixels, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), sampling, null);
            }
            return new Bitmap { Pixels = result };
        }

        public bool Compress(CompressFormat format, int quality, Stream stream) => Pixels.Encode(stream, format.Format, quality);

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat { Format = SKEncodedImageFormat.Jpeg };
            internal SKEncodedImageFormat Format;
        }
    }

    public static class BitmapFactory
    {
        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length) =>
            Task.Run(() => new Bitmap { Pixels = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)) });
    }

    public class Matrix
    {
        internal SKMatrix Value = SKMatrix.Identity;
        public void PreRotate(float degrees) => Value = Value.PreConcat(SKMatrix.CreateRotationDegrees(degrees));
        public void PostScale(float sx, float sy) => Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy));
    }
}

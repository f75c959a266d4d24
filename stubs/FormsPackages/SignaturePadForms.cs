// Stand-in for SignaturePad.Forms (SignaturePadView, SignatureImageFormat,
// ImageConstructionSettings). The view keeps the strokes the host draws (AddStroke) and
// GetImageStreamAsync paints them into a real PNG, encoded here (zlib through DeflateStream).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png
    }

    public class ImageConstructionSettings
    {
        public Color BackgroundColor { get; set; }
        public Color StrokeColor { get; set; }
    }

    public class SignaturePadView : View
    {
        readonly List<Point[]> _strokes = new List<Point[]>();

        public float StrokeWidth { get; set; } = 2;
        public Color StrokeColor { get; set; } = Color.Black;
        public string CaptionText { get; set; }

        /// <summary>
        /// Host side: one pen stroke, in view coordinates.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            Point[] stroke = points.ToArray();
            if (stroke.Length > 0)
            {
                _strokes.Add(stroke);
            }
        }

        /// <summary>
        /// A MemoryStream holding the strokes as a PNG on a transparent background, or null when
        /// nothing was drawn. shouldCrop trims the image to the strokes; otherwise it covers the
        /// view from its top-left corner. No scaling is asked for, so keepAspectRatio changes nothing.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop, bool keepAspectRatio)
        {
            // The format argument is never read and the bytes are always PNG; the library's
            // SignatureImageFormat also has Jpeg and encodes the image in the format asked for,
            // while this stub's enum offers only Png.
            if (_strokes.Count == 0)
            {
                return Task.FromResult<Stream>(null);
            }

            IEnumerable<Point> all = _strokes.SelectMany(s => s);
            double radius = Math.Max(0.5, StrokeWidth / 2.0);
            double pad = radius + 1;
            double left = shouldCrop ? all.Min(p => p.X) - pad : 0;
            double top = shouldCrop ? all.Min(p => p.Y) - pad : 0;
            double right = shouldCrop ? all.Max(p => p.X) + pad : Math.Max(Width, all.Max(p => p.X) + pad);
            double bottom = shouldCrop ? all.Max(p => p.Y) + pad : Math.Max(Height, all.Max(p => p.Y) + pad);
            int width = (int)Math.Ceiling(right - left);
            int height = (int)Math.Ceiling(bottom - top);

            Color color = StrokeColor.R < 0 ? Color.Black : StrokeColor;
            byte[] ink = { (byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255) };
            byte[] pixels = new byte[width * height * 4];

            foreach (Point[] stroke in _strokes)
            {
                for (int i = 0; i < stroke.Length; i++)
                {
                    Point from = i == 0 ? stroke[0] : stroke[i - 1];
                    Point to = stroke[i];
                    int steps = (int)Math.Ceiling(from.Distance(to) * 2) + 1;
                    for (int s = 0; s <= steps; s++)
                    {
                        double x = from.X + (to.X - from.X) * s / steps - left;
                        double y = from.Y + (to.Y - from.Y) * s / steps - top;
                        Stamp(pixels, width, height, x, y, radius, ink);
                    }
                }
            }

            return Task.FromResult<Stream>(new MemoryStream(EncodePng(width, height, pixels)));
        }

        static void Stamp(byte[] pixels, int width, int height, double cx, double cy, double radius, byte[] ink)
        {
            for (int y = (int)Math.Floor(cy - radius); y <= (int)Math.Ceiling(cy + radius); y++)
            {
                for (int x = (int)Math.Floor(cx - radius); x <= (int)Math.Ceiling(cx + radius); x++)
                {
                    double dx = x + 0.5 - cx;
                    double dy = y + 0.5 - cy;
                    if (x >= 0 && y >= 0 && x < width && y < height && dx * dx + dy * dy <= radius * radius)
                    {
                        Buffer.BlockCopy(ink, 0, pixels, (y * width + x) * 4, 4);
                    }
                }
            }
        }

        static byte[] EncodePng(int width, int height, byte[] rgba)
        {
            // Each scanline starts with filter type 0 (none).
            byte[] raw = new byte[height * (width * 4 + 1)];
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(rgba, y * width * 4, raw, y * (width * 4 + 1) + 1, width * 4);
            }

            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
            {
                deflate.Write(raw, 0, raw.Length);
            }
            uint a = 1, b = 0;
            foreach (byte value in raw)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            WriteUInt(zlib, (b << 16) | a);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteUInt(header, (uint)width);
            WriteUInt(header, (uint)height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5); // 8-bit RGBA, no interlace
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            WriteUInt(png, (uint)data.Length);
            png.Write(typeAndData, 0, typeAndData.Length);

            uint crc = 0xFFFFFFFF;
            foreach (byte value in typeAndData)
            {
                crc ^= value;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteUInt(png, crc ^ 0xFFFFFFFF);
        }

        static void WriteUInt(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }
    }
}

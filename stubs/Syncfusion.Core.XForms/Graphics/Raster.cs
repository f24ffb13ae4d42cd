// Stands in for the drawing surface the Syncfusion controls render strokes onto (Syncfusion.Xamarin.Core package).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Graphics
{
    /// <summary>
    /// An RGBA picture that strokes are drawn onto and that is written out as PNG.
    /// </summary>
    internal sealed class Raster
    {
        private readonly byte[] _pixels;

        public Raster(int width, int height, Color background)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(nameof(width), "A picture needs a positive size.");
            Width = width;
            Height = height;
            _pixels = new byte[width * height * 4];
            for (var i = 0; i < width * height; i++)
                SetPixel(i % width, i / width, background);
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// A polyline of the given width, drawn as round dots along each segment.
        /// </summary>
        public void DrawStroke(IReadOnlyList<Point> points, double strokeWidth, Color color)
        {
            if (points == null || points.Count == 0)
                return;
            var radius = Math.Max(strokeWidth, 1) / 2;
            if (points.Count == 1)
            {
                Dot(points[0].X, points[0].Y, radius, color);
                return;
            }
            for (var i = 1; i < points.Count; i++)
            {
                var a = points[i - 1];
                var b = points[i];
                var length = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                var steps = Math.Max(1, (int)Math.Ceiling(length / Math.Max(radius / 2, 0.5)));
                for (var s = 0; s <= steps; s++)
                {
                    var t = (double)s / steps;
                    Dot(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, radius, color);
                }
            }
        }

        public byte[] ToPng()
        {
            using (var output = new MemoryStream())
            {
                output.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

                var header = new byte[13];
                WriteBigEndian(header, 0, (uint)Width);
                WriteBigEndian(header, 4, (uint)Height);
                header[8] = 8;  // bit depth
                header[9] = 6;  // colour type RGBA
                WriteChunk(output, "IHDR", header);

                using (var raw = new MemoryStream())
                {
                    using (var zlib = new ZLibStream(raw, CompressionLevel.Optimal, true))
                    {
                        for (var y = 0; y < Height; y++)
                        {
                            zlib.WriteByte(0); // no filter
                            zlib.Write(_pixels, y * Width * 4, Width * 4);
                        }
                    }
                    WriteChunk(output, "IDAT", raw.ToArray());
                }

                WriteChunk(output, "IEND", new byte[0]);
                return output.ToArray();
            }
        }

        private void Dot(double cx, double cy, double radius, Color color)
        {
            var minX = (int)Math.Floor(cx - radius);
            var maxX = (int)Math.Ceiling(cx + radius);
            var minY = (int)Math.Floor(cy - radius);
            var maxY = (int)Math.Ceiling(cy + radius);
            for (var y = minY; y <= maxY; y++)
                for (var x = minX; x <= maxX; x++)
                    if ((x - cx) * (x - cx) + (y - cy) * (y - cy) <= radius * radius)
                        SetPixel(x, y, color);
        }

        private void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                return;
            var i = (y * Width + x) * 4;
            _pixels[i] = (byte)Math.Round(color.R * 255);
            _pixels[i + 1] = (byte)Math.Round(color.G * 255);
            _pixels[i + 2] = (byte)Math.Round(color.B * 255);
            _pixels[i + 3] = (byte)Math.Round((color.A < 0 ? 1 : color.A) * 255);
        }

        private static void WriteChunk(Stream output, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            output.Write(length, 0, 4);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            output.Write(typeBytes, 0, 4);
            output.Write(data, 0, data.Length);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, Crc32(typeBytes.Concat(data)));
            output.Write(crc, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(IEnumerable<byte> bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}

// Stands in for the ImageTools library (ImageTools.ExtendedImage and its extensions ToImage and
// WriteToStream): an image taken from an element has the element's size and blank pixels, as no
// renderer draws here; the PNG encoder writes a real PNG file of that size.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;

namespace ImageTools
{
    public class ExtendedImage
    {
        internal ExtendedImage(int pixelWidth, int pixelHeight) { PixelWidth = pixelWidth; PixelHeight = pixelHeight; }
        internal int PixelWidth { get; private set; }
        internal int PixelHeight { get; private set; }
    }

    public static class ImageExtensions
    {
        /// <summary>The element as an image of its rendered size (blank: nothing is drawn).</summary>
        public static ExtendedImage ToImage(this UIElement element)
        {
            return new ExtendedImage((int)element.RenderSize.Width, (int)element.RenderSize.Height);
        }

        /// <summary>Writes the image with the encoder for the file name's extension (only ".png" here).</summary>
        public static void WriteToStream(this ExtendedImage image, Stream stream, string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (!string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("No encoder for the file extension '" + extension + "'.", "fileName");
            PngEncoder.Encode(image, stream);
        }
    }

    /// <summary>PNG: signature, IHDR (8-bit RGBA), one IDAT of zlib-compressed scanlines, IEND.</summary>
    internal static class PngEncoder
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        public static void Encode(ExtendedImage image, Stream stream)
        {
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteUInt32(header, 0, (uint)image.PixelWidth);
            WriteUInt32(header, 4, (uint)image.PixelHeight);
            header[8] = 8;  // bit depth
            header[9] = 6;  // colour type: RGBA
            WriteChunk(stream, "IHDR", header);
            var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                var scanline = new byte[1 + image.PixelWidth * 4];  // filter byte 0, then transparent pixels
                for (int y = 0; y < image.PixelHeight; y++) zlib.Write(scanline, 0, scanline.Length);
            }
            WriteChunk(stream, "IDAT", packed.ToArray());
            WriteChunk(stream, "IEND", new byte[0]);
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var typeBytes = Encoding.ASCII.GetBytes(type);
            var length = new byte[4];
            WriteUInt32(length, 0, (uint)data.Length);
            stream.Write(length, 0, 4);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFF, typeBytes), data) ^ 0xFFFFFFFF;
            var crcBytes = new byte[4];
            WriteUInt32(crcBytes, 0, crc);
            stream.Write(crcBytes, 0, 4);
        }

        private static void WriteUInt32(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc(uint crc, byte[] data)
        {
            foreach (byte b in data) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}

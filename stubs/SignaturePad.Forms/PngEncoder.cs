// Part of the stand-in for the SignaturePad package: writes the signature image as a PNG file.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SignaturePad.Forms
{
    /// <summary>
    /// Encodes RGBA pixels as a PNG in memory: Encode puts a zero filter byte before each row,
    /// writes the header chunk, wraps the rows in one zlib stream (DeflateStream output plus an
    /// Adler-32 checksum) as the single data chunk, then writes an empty end chunk. WriteChunk
    /// frames each chunk with its big-endian length and a CRC-32 over type and data, using a table
    /// built once.
    /// </summary>
    internal static class PngEncoder
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        /// <summary>
        /// A PNG of width x height pixels, 8-bit RGBA, from rgba (rows top to bottom).
        /// </summary>
        internal static byte[] Encode(int width, int height, byte[] rgba)
        {
            // Every row starts with filter type 0 (none).
            byte[] raw = new byte[height * (width * 4 + 1)];
            for (int y = 0; y < height; y++)
            {
                System.Buffer.BlockCopy(rgba, y * width * 4, raw, y * (width * 4 + 1) + 1, width * 4);
            }

            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;

            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", Zlib(raw));
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        // zlib stream: header, raw deflate data, Adler-32 of the uncompressed data.
        private static byte[] Zlib(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                output.WriteByte(0x78);
                output.WriteByte(0x9C);
                using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
                {
                    deflate.Write(data, 0, data.Length);
                }

                uint a = 1;
                uint b = 0;
                foreach (byte value in data)
                {
                    a = (a + value) % 65521;
                    b = (b + a) % 65521;
                }

                byte[] adler = new byte[4];
                WriteBigEndian(adler, 0, (b << 16) | a);
                output.Write(adler, 0, 4);
                return output.ToArray();
            }
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            byte[] number = new byte[4];
            WriteBigEndian(number, 0, (uint)data.Length);
            png.Write(number, 0, 4);
            png.Write(typeBytes, 0, 4);
            png.Write(data, 0, data.Length);

            uint crc = 0xFFFFFFFF;
            foreach (byte value in typeBytes)
            {
                crc = CrcTable[(crc ^ value) & 0xFF] ^ (crc >> 8);
            }
            foreach (byte value in data)
            {
                crc = CrcTable[(crc ^ value) & 0xFF] ^ (crc >> 8);
            }

            WriteBigEndian(number, 0, crc ^ 0xFFFFFFFF);
            png.Write(number, 0, 4);
        }

        private static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}

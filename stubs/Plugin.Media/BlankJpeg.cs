// Part of the Plugin.Media stand-in: encodes the camera's blank picture, an all-white baseline
// JPEG (one grey channel, quantisation 1). Every 8x8 block of a white picture has the same DC value
// and no AC values, so the scan holds the first block's DC, then a zero difference and an
// end-of-block for every block.
using System.Collections.Generic;

namespace Plugin.Media
{
    static class BlankJpeg
    {
        public static byte[] Encode(int width, int height)
        {
            var jpeg = new List<byte>();
            jpeg.AddRange(new byte[] { 0xFF, 0xD8 });
            // JFIF header.
            jpeg.AddRange(new byte[] { 0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0x00, 0x01, 0x01, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x00 });
            // Quantisation table 0: all ones.
            jpeg.AddRange(new byte[] { 0xFF, 0xDB, 0x00, 0x43, 0x00 });
            for (var i = 0; i < 64; i++)
            {
                jpeg.Add(1);
            }
            // Frame: 8 bits, height x width, one component (id 1, 1x1 sampling, table 0).
            jpeg.AddRange(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 0x08, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 0x01, 0x01, 0x11, 0x00 });
            // DC table 0: two codes of 2 bits, 00 = difference category 0, 01 = category 10.
            AddHuffmanTable(jpeg, 0x00, 2, new byte[] { 0x00, 0x0A });
            // AC table 0: one code of 1 bit, 0 = end of block.
            AddHuffmanTable(jpeg, 0x10, 1, new byte[] { 0x00 });
            // Scan of the one component.
            jpeg.AddRange(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00 });

            var bits = new BitWriter(jpeg);
            var blocks = ((width + 7) / 8) * ((height + 7) / 8);
            // White (255) shifted by 128, times 8 for the DC term: 1016, category 10.
            bits.Write(0b01, 2);
            bits.Write(1016, 10);
            bits.Write(0, 1);
            for (var i = 1; i < blocks; i++)
            {
                bits.Write(0b00, 2);
                bits.Write(0, 1);
            }
            bits.Flush();

            jpeg.AddRange(new byte[] { 0xFF, 0xD9 });
            return jpeg.ToArray();
        }

        /// <summary>
        /// A table whose codes all have the same length.
        /// </summary>
        static void AddHuffmanTable(List<byte> jpeg, byte tableClassAndId, int codeLength, byte[] symbols)
        {
            var length = 2 + 1 + 16 + symbols.Length;
            jpeg.AddRange(new byte[] { 0xFF, 0xC4, (byte)(length >> 8), (byte)length, tableClassAndId });
            for (var i = 1; i <= 16; i++)
            {
                jpeg.Add(i == codeLength ? (byte)symbols.Length : (byte)0);
            }
            jpeg.AddRange(symbols);
        }

        class BitWriter
        {
            readonly List<byte> output;
            int current;
            int count;

            public BitWriter(List<byte> output)
            {
                this.output = output;
            }

            public void Write(int value, int length)
            {
                for (var i = length - 1; i >= 0; i--)
                {
                    current = (current << 1) | ((value >> i) & 1);
                    count++;
                    if (count == 8)
                    {
                        Emit();
                    }
                }
            }

            /// <summary>
            /// Pads the last byte with ones.
            /// </summary>
            public void Flush()
            {
                while (count != 0)
                {
                    Write(1, 1);
                }
            }

            void Emit()
            {
                output.Add((byte)current);
                // A 0xFF in the scan is followed by a stuffed zero.
                if (current == 0xFF)
                {
                    output.Add(0x00);
                }
                current = 0;
                count = 0;
            }
        }
    }
}

// Stands in for the technicians' REST server: makes the files it serves, small but real ones (a
// one-page PDF for each guide, a PNG photo for each earlier visit), at start.
using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace JalveNix.Tecnicos.Server
{
    public static class Files
    {
        /// <summary>
        /// A one-page PDF with the given lines in Helvetica (accents dropped: the standard font has
        /// no Unicode).
        /// </summary>
        public static byte[] Pdf(params string[] lines)
        {
            var text = new StringBuilder("BT /F1 18 Tf 72 770 Td");
            for (int i = 0; i < lines.Length; i++)
            {
                text.Append(i == 0 ? " " : " /F1 12 Tf 0 -26 Td ").Append('(').Append(Escape(lines[i])).Append(") Tj");
            }
            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Length {text.Length} >>\nstream\n{text}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets)
            {
                pdf.Append(o.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string Escape(string value)
        {
            var plain = new StringBuilder();
            foreach (var c in (value ?? "").Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }
                if (c == '(' || c == ')' || c == '\\')
                {
                    plain.Append('\\');
                }
                plain.Append(c < 128 ? c : '?');
            }
            return plain.ToString();
        }

        /// <summary>
        /// A 16x16 RGB PNG whose colours follow the seed, so each photo differs.
        /// </summary>
        public static byte[] Png(int seed)
        {
            const int size = 16;
            var raw = new byte[size * (1 + size * 3)];
            for (int y = 0, i = 0; y < size; y++)
            {
                raw[i++] = 0;
                for (int x = 0; x < size; x++)
                {
                    bool stripe = (x + y + seed) % 4 < 2;
                    raw[i++] = (byte)(stripe ? 40 + seed * 53 % 200 : 230);
                    raw[i++] = (byte)(stripe ? 90 + seed * 31 % 150 : 230);
                    raw[i++] = (byte)(stripe ? 160 : 230);
                }
            }
            byte[] packed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal))
                {
                    z.Write(raw, 0, raw.Length);
                }
                packed = ms.ToArray();
            }
            using var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", new byte[] { 0, 0, 0, size, 0, 0, 0, size, 8, 2, 0, 0, 0 });
            Chunk(png, "IDAT", packed);
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = Encoding.ASCII.GetBytes(type);
            Write32(s, (uint)data.Length);
            s.Write(head);
            s.Write(data);
            Write32(s, Crc(head.Concat(data)));
        }

        private static void Write32(Stream s, uint v)
        {
            s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        }

        private static uint Crc(IEnumerable<byte> bytes)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                c ^= b;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
            }
            return c ^ 0xFFFFFFFF;
        }
    }
}

// Stands in for Xamarin.Essentials.ColorConverters.FromHex: a hex colour text ("#RGB", "#ARGB",
// "#RRGGBB" or "#AARRGGBB", the "#" optional) as a System.Drawing.Color.
using System;
using System.Drawing;
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class ColorConverters
    {
        public static Color FromHex(string hex)
        {
            if (hex == null)
            {
                throw new ArgumentNullException(nameof(hex));
            }

            var digits = hex.TrimStart('#');
            if (digits.Length == 3 || digits.Length == 4)
            {
                // Each short digit stands for a doubled one: "F0A" is "FF00AA".
                var doubled = "";
                foreach (var c in digits)
                {
                    doubled += new string(c, 2);
                }
                digits = doubled;
            }

            if (digits.Length == 6)
            {
                digits = "FF" + digits;
            }

            if (digits.Length != 8)
            {
                throw new ArgumentException("Not a hex colour: " + hex, nameof(hex));
            }

            return Color.FromArgb(int.Parse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }
}

/*
 * Estimates the grid row height an editor needs for its bound text. The height is based on the
 * count of lines plus wrapping, and never goes below a floor.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Converters
{
    public class RowHeightEditorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, null))
            {
                // Null text gets a fixed 45, below the 65 floor that any text receives.
                return new GridLength(45);
            }

            var valueSplit = value.ToString().Split("\n");

            if (valueSplit.Length == 0)
            {
                return new GridLength(45);
            }

            // Each newline-separated piece counts as one line, plus one extra line per 64
            // characters of total text; for example, a 200-character single line gives 1 + 3 = 4
            // lines.
            var totalLine = valueSplit.Length + value.ToString().Length / 64;
            // At 19 units per line, those 4 lines give 76; short text such as "ab\ncd" gives 2 ×
            // 19 = 38 and is raised to 65.
            var val = 19 * totalLine;
            if (val < 65)
            {
                val = 65;
            }

            return new GridLength(val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Conversor não suportado");
        }
    }
}

/*
 * Sizes a row or column to fit its bound text. Six units per character plus a fixed margin; null
 * or empty text falls back to a star length.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Converters
{
    public class RowWidthCharacteresConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, null))
            {
                return new GridLength(1, GridUnitType.Star);
            }

            var text = value.ToString();

            if (string.IsNullOrEmpty(text))
            {
                return new GridLength(1, GridUnitType.Star);
            }

            // Example: "abcd" gives 4 × 6 + 18 = 42 units.
            return new GridLength(text.Length*6 + 18);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Conversor não suportado");
        }
    }
}

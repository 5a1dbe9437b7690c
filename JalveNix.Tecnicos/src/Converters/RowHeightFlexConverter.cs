/*
 * Sizes a grid row from a numeric count. Items are grouped five per block, each block 120 units
 * tall, with null or empty input falling back to a star row.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Converters
{
    public class RowHeightFlexConverter : IValueConverter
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

            // Dividing by 5 and rounding up counts the blocks: "7" gives 1.4, rounded to 2, for a
            // height of 240, while "0" gives a zero-height row; decimal.Parse reads the text using
            // the current culture.
            return new GridLength((int)Math.Ceiling(decimal.Parse(text) / 5) * 120 );
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Conversor não suportado");
        }
    }
}

/*
 * Turns a bound value into an absolute row height. Null or empty text collapses the row to zero;
 * other text is parsed as a number by DoubleHelperCore.TryParseResult.
 */
using JalveNix.FXCore.Helper;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Converters
{
    public class RowNullOrHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, null))
            {
                return new GridLength(0);
            }

            var text = value.ToString();

            if (string.IsNullOrEmpty(text))
            {
                return new GridLength(0);
            }
            var valueAux = DoubleHelperCore.TryParseResult(text);

            // The Value of the parse result becomes the height directly, so "48" yields a fixed
            // row of 48 units.
            return new GridLength(valueAux.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Conversor não suportado");
        }
    }
}

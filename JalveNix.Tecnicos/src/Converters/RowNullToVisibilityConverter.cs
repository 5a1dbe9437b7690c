/*
 * Shows or hides a grid row from a bound value. Null, empty, or "false" collapses it to zero
 * height, and anything else makes it fill as a star row.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Converters
{
    public class RowNullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, null))
            {
                return new GridLength(0);
            }

            var text = value.ToString();

            // The comparison ignores case, so a bound bool false ("False") hides the row, while
            // true or any other non-empty text shows it.
            if (string.IsNullOrEmpty(text) || text.ToLower() == "false")
            {
                return new GridLength(0);
            }

            return new GridLength(1, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Conversor não suportado");
        }
    }
}

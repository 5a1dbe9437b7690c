/*
 * Shows a grid row only when the bound value parses as the integer 4. Null or any other number
 * collapses it to zero height.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Converters
{
    public class RowVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, null))
            {
                return new GridLength(0);
            }

            // The value is read through its string form, so both the int 4 and the text "4" show
            // the row.
            if (int.Parse(value.ToString()) == 4)
            {
                return new GridLength(1, GridUnitType.Star);
            }

            return new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Conversor não suportado");
        }
    }
}

/*
 * Converts a bound "count|size" string into a grid row height. Null gives a proportional star row;
 * otherwise the first two parts are multiplied into a fixed height.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Converters
{
    public class RowHeightCountRowsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, null))
            {
                return new GridLength(1, GridUnitType.Star);
            }

            var valueSplit = value.ToString().Split('|');

            // Example: "3|40" splits into 3 and 40, giving a fixed row of 120 units.
            return new GridLength(int.Parse(valueSplit[0]) * int.Parse(valueSplit[1]));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Conversor não suportado");
        }
    }
}

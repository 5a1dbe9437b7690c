/*
 * Parses decimal text written with either separator and formats doubles for links or for Brazilian
 * Portuguese display. Every parser here goes through TryParseNull.
 */
using System.Globalization;

namespace JalveNix.FXCore.Helper
{
    public static class DoubleHelperCore
    {
        /// <summary>
        /// Accepts "1.5" and "1,5" alike, whatever the device's culture.
        /// </summary>
        public static double? TryParseNull(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            // Commas become points before an invariant parse, so "1,5" gives 1.5. But "1.234,5"
            // becomes "1.234.5" and gives null.
            return double.TryParse(value.Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : (double?)null;
        }

        public static double? TryParseResult(this string value)
        {
            return TryParseNull(value);
        }

        public static double TryParseZero(this string value)
        {
            return TryParseNull(value) ?? 0;
        }

        public static bool IsDoubleRealNumber(this string value)
        {
            var number = TryParseNull(value);
            // Text such as "NaN" or "Infinity" parses but is rejected here.
            return number.HasValue && !double.IsNaN(number.Value) && !double.IsInfinity(number.Value);
        }

        /// <summary>
        /// Always with a "." as the decimal separator, as map links need.
        /// </summary>
        public static string ToStringPoint(this double? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        public static string ToStringN2(double value)
        {
            // pt-BR groups thousands with dots and uses a decimal comma, so 1234.5 gives
            // "1.234,50".
            return value.ToString("N2", CultureInfo.GetCultureInfo("pt-BR"));
        }

        public static string FormatPoint(this double value)
        {
            // Also pt-BR: 2.456 gives "2,46" and 3 gives "3".
            return value.ToString("0.##", CultureInfo.GetCultureInfo("pt-BR"));
        }
    }
}

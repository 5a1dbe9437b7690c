using System;
using System.Globalization;

namespace JalveNix.FXCore.Helper
{
    public static class DateHelperCore
    {
        public static DateTime? TryParseDateNull(string value, string format)
        {
            return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result) ? result : (DateTime?)null;
        }

        /// <summary>
        /// The time in Brasília (UTC-3, no daylight saving), whatever the device's zone.
        /// </summary>
        public static DateTime GetDateTimePTBR()
        {
            return DateTime.UtcNow.AddHours(-3);
        }

        /// <summary>
        /// The day of the date joined to the time of day; "" when either is missing.
        /// </summary>
        public static string GetAndSetDateForSOFormat(DateTime? date, TimeSpan? time, string format)
        {
            if (!date.HasValue || !time.HasValue)
                return string.Empty;

            return date.Value.Date.Add(time.Value).ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when the four moments come in order: start &lt;= second &lt;= third &lt;= end.
        /// </summary>
        public static bool TimePeriodOverlap(this DateTime start, DateTime second, DateTime third, DateTime end)
        {
            return start <= second && second <= third && third <= end;
        }
    }
}

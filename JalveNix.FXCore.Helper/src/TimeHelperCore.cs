/*
 * Formats a TimeSpan as hours and minutes. Days are dropped, so 1.02:30 gives "02:30".
 */
using System;

namespace JalveNix.FXCore.Helper
{
    public static class TimeHelperCore
    {
        public static string ToStringTime(TimeSpan time)
        {
            return time.ToString(@"hh\:mm");
        }
    }
}

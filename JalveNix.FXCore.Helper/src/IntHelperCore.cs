/*
 * Parses an int, giving null for null, non-numeric or out-of-range text.
 */
namespace JalveNix.FXCore.Helper
{
    public static class IntHelperCore
    {
        public static int? TryParseResult(string value)
        {
            return int.TryParse(value, out int result) ? result : (int?)null;
        }
    }
}

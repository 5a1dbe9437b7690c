/*
 * Accepts trimmed text with exactly one @, no inner whitespace, and a dot between non-empty parts
 * after the @.
 */
using System.Text.RegularExpressions;

namespace JalveNix.FXCore.Helper
{
    public static class EmailHelperCore
    {
        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}

/*
 * Small text helpers for names, CNPJ formatting, plural suffixes and short random identifiers.
 */
using System;
using System.Linq;

namespace JalveNix.FXCore.Helper
{
    public static class StringHelperCore
    {
        public static string GetFirstName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return string.Empty;

            // Only spaces split the name, so "  Ana Maria" gives "Ana".
            return name.Trim().Split(' ')[0];
        }

        public static string CNPJFormat(string cnpj)
        {
            if (string.IsNullOrEmpty(cnpj))
                return cnpj;

            // Only the digits count: "12345678000199" becomes "12.345.678/0001-99"; any other
            // length is returned as it came.
            var digits = new string(cnpj.Where(char.IsDigit).ToArray());
            if (digits.Length != 14)
                return cnpj;

            // Leading zeros survive: "01234567000199" parses to 1234567000199, and the pattern
            // pads it back to "01.234.567/0001-99".
            return Convert.ToUInt64(digits).ToString(@"00\.000\.000\/0000\-00");
        }

        public static string LastSimplePlural(int count)
        {
            // Zero and negative counts also get "s".
            return count == 1 ? string.Empty : "s";
        }

        public static string GenerateShortGuid()
        {
            // The "N" form has 32 hex digits and no hyphens, and this keeps the first 8.
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}

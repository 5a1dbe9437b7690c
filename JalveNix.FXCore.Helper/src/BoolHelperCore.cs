/*
 * Converts nullable booleans to and from the Portuguese words Sim and Não, and builds an in-range
 * or out-of-range label.
 */
namespace JalveNix.FXCore.Helper
{
    public static class BoolHelperCore
    {
        public const string Sim = "Sim";
        public const string Nao = "Não";

        public static string ToStringBool(bool? value)
        {
            // Null becomes an empty string, which ToBoolNull reads back as null.
            if (!value.HasValue)
                return string.Empty;

            return value.Value ? Sim : Nao;
        }

        public static bool ToBool(this string value)
        {
            return ToBoolNull(value) ?? false;
        }

        public static bool? ToBoolNull(this string value)
        {
            // Case is ignored but accents are not, so "nao" gives null.
            if (string.Equals(value, Sim, System.StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(value, Nao, System.StringComparison.OrdinalIgnoreCase))
                return false;
            return null;
        }

        public static string OutOfReachFormat(bool outOfReach, bool upperCase)
        {
            var text = outOfReach ? "Fora do alcance" : "Dentro do alcance";
            // ToUpper follows the current culture.
            return upperCase ? text.ToUpper() : text;
        }
    }
}

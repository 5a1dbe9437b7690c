namespace JalveNix.Tecnicos.Helpers
{
    public static class IntHelper
    {
        /// <summary>
        /// verifica se uma string é km
        /// </summary>
        /// <param name="value">string para verificar</param>
        /// <returns>retorna TRUE se for km</returns>
        public static bool CheckIsKM(string value)
        {
            // A value counts as mileage when it parses as an int, is at most 6 characters and is
            // above zero. Example: "123456" passes; "0", "-5" and "1234567" fail.
            int? checkInt = FXCore.Helper.IntHelperCore.TryParseResult(value);
            return checkInt.HasValue && value.Length <= 6 && checkInt.Value > 0;
        }

        /// <summary>
        /// True when the start mileage is greater than the end mileage. Both must parse, or Value
        /// throws.
        /// </summary>
        public static bool CompareKM(string start, string end)
        {
            int? startKM = FXCore.Helper.IntHelperCore.TryParseResult(start);
            int? endKM = FXCore.Helper.IntHelperCore.TryParseResult(end);

            return startKM.Value > endKM.Value;
        }
    }
}

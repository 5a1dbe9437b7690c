/*
 * Reports whether a string parses as any JSON token by attempting a Newtonsoft parse and turning
 * its reader error into false.
 */
using Newtonsoft.Json.Linq;

namespace JalveNix.FXCore.Helper
{
    public static class JsonHelperCore
    {
        public static bool IsJsonFormat(string value)
        {
            try
            {
                JToken.Parse(value);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }
    }
}

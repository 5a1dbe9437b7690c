using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Helpers
{
    public static class StringHelpers
    {
        /// <summary>
        /// "InstructionManual" gives "Instruction Manual".
        /// </summary>
        public static string SplitCamelCase(string value)
        {
            return Regex.Replace(value, "(?<=[a-z])([A-Z])", " $1");
        }

        /// <summary>
        /// Icon for a "Sim"/"Não" answer where "Sim" is the good outcome: "Sim" shows IconOk,
        /// anything else IconError.
        /// </summary>
        public static object ToIconErrorOrOk(this string value)
        {
            return value == "Sim" ? Application.Current.Resources["IconOk"] : Application.Current.Resources["IconError"];
        }

        /// <summary>
        /// Icon for a "Sim"/"Não" answer where "Sim" needs attention: "Sim" shows IconWarning,
        /// anything else IconOk.
        /// </summary>
        public static object ToIconWarningOrOk(this string value)
        {
            return value == "Sim" ? Application.Current.Resources["IconWarning"] : Application.Current.Resources["IconOk"];
        }
    }
}

// Stands in for the Android device/platform: Java.Util.Locale, the device's language and country.
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            Language = language ?? "";
            Country = country ?? "";
        }

        // The device's locale follows the culture of the process it runs in (en_US when that culture is invariant).
        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                if (culture.Name.Length == 0)
                {
                    return new Locale("en", "US");
                }
                var parts = culture.Name.Split('-');
                return new Locale(culture.TwoLetterISOLanguageName, parts.Length > 1 ? parts[parts.Length - 1] : "");
            }
        }

        public string Language { get; }

        public string Country { get; }

        public override bool Equals(object obj)
        {
            return obj is Locale other && other.Language == Language && other.Country == Country;
        }

        public override int GetHashCode()
        {
            return (Language + "_" + Country).GetHashCode();
        }

        public override string ToString()
        {
            return Country.Length > 0 ? Language + "_" + Country : Language;
        }
    }
}

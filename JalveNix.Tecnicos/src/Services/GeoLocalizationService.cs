using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalveNix.Tecnicos.Services
{
    /// <summary>
    /// Device position sent with the reports.
    /// </summary>
    public class GeoLocalizationService
    {
        /// <summary>
        /// Last position the device knows, without waiting for a new fix. Both values are null
        /// when there is none or location is not allowed.
        /// </summary>
        public async Task<(double? lat, double? lng)> GetLastLocation()
        {
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    return (location.Latitude, location.Longitude);
                }
            }
            catch (Exception)
            {
            }

            return (null, null);
        }
    }
}

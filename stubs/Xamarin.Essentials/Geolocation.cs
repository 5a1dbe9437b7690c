// Stands in for Xamarin.Essentials.Geolocation and Location: the device's last known position. The
// device stand-in has no location provider, so no fix has ever been recorded and, as the package
// does on a device without one, the last known location is null.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult<Location>(null);
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}

/*
 * Holds a latitude and longitude as plain doubles with no range checks, and lists two distance
 * units in DistanceType.
 */
namespace JalveNix.FXCore.Helper
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum DistanceType
    {
        kilometros,
        milhas
    }
}

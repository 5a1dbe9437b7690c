/*
 * Computes the great-circle distance between two positions with the haversine formula, and a ratio
 * of two numbers rounded to two decimals that yields 0 for a zero divisor.
 */
namespace JalveNix.FXCore.Helper
{
    using System;

    public class MathHelperCore
    {
        public double? Distance(Position pos1, Position pos2, DistanceType type)
        {
            try
            {
                // The Earth's radius in the unit asked for: 6371 km, or 3960 miles.
                double radius = type == DistanceType.kilometros ? 6371 : 3960;
                double dLatitude = this.ToRadian(pos2.Latitude - pos1.Latitude);
                double dLongitude = this.ToRadian(pos2.Longitude - pos1.Longitude);
                double a = Math.Sin(dLatitude / 2) * Math.Sin(dLatitude / 2) + Math.Cos(this.ToRadian(pos1.Latitude)) * Math.Cos(this.ToRadian(pos2.Latitude)) * Math.Sin(dLongitude / 2) * Math.Sin(dLongitude / 2);
                // Math.Min caps sqrt(a) at 1 because rounding can push it just past 1, where Asin
                // would return NaN.
                double c = 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
                return radius * c;
            }
            catch (Exception ex)
            {
                // Any exception gives null instead of propagating to the caller.
                return null;
            }
        }

        public static double CalcMediaForTwoDatas(double d1, double d2)
        {
            if (d2 == 0)
                return 0;
            // Math.Round rounds halves to even by default, so 10 / 3 gives 3.33 and 0.125 / 1
            // gives 0.12.
            return Math.Round(d1 / d2, 2);
        }

        public static double CalcMediaForTwoDatas(decimal d1, decimal d2)
        {
            return CalcMediaForTwoDatas((double)d1, (double)d2);
        }

        private double ToRadian(double val)
        {
            return (Math.PI / 180) * val;
        }
    }
}

/*
 * Computes the great-circle distance between two latitude/longitude points given in degrees, using
 * the haversine formula. The Earth radius is 3960 miles or 6371 km, chosen by DistanceType, and
 * KmToMiles converts kilometres to miles.
 */
using System;

namespace beldaLix
{
    public enum DistanceType { Miles, Kilometers };

    public class GPS
    {
        public static double Distance(double Latitude1, double Longitude1, double Latitude2, double Longitude2, DistanceType type)
        {
            double R = (type == DistanceType.Miles) ? 3960 : 6371;
            double dLat = ToRadian(Latitude2 - Latitude1);
            double dLon = ToRadian(Longitude2 - Longitude1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(ToRadian(Latitude1)) * Math.Cos(ToRadian(Latitude2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Rounding can push Sqrt(a) slightly above 1 for nearly opposite points, and clamping
            // it keeps Asin from returning NaN.
            double c = 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            return R * c;
        }

        public static double ToRadian(double val)
        {
            return (Math.PI / 180) * val;
        }

        public static double KmToMiles(double km)
        {
            return km * 0.621371192;
        }
    }
}

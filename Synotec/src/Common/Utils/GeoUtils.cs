using System;
using System.Globalization;
using System.Linq;

namespace Synotec.Common.Utils
{
    public static class GeoUtils
    {
        const double EARTH_RADIUS_KM = 6371.0088;

        /// <summary>
        /// The value cut (not rounded) to the given decimals; values with maxIntegerDigits or
        /// more whole digits are shown without decimals.
        /// </summary>
        public static string TruncateDouble(double value, int decimals, int maxIntegerDigits)
        {
            var whole = Math.Truncate(value);
            if (Math.Abs(whole).ToString(CultureInfo.InvariantCulture).Length >= maxIntegerDigits)
                decimals = 0;
            var factor = Math.Pow(10, decimals);
            return (Math.Truncate(value * factor) / factor).ToString("0." + new string('#', Math.Max(decimals, 1)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A coordinate ("lat", "lon") with six decimals, a heading ("dir") in whole degrees.
        /// </summary>
        public static string FormatGps(double value, string kind) =>
            kind == "dir" ? value.ToString("0", CultureInfo.InvariantCulture) + "°" : value.ToString("0.000000", CultureInfo.InvariantCulture);

        public static float MetersToMiles(float meters) => meters / 1609.344f;

        /// <summary>
        /// An EXIF coordinate "d/1,m/1,s/100" in decimal degrees.
        /// </summary>
        public static double ToGeoDegrees(string exifRational)
        {
            var parts = (exifRational ?? string.Empty).Split(',').Select(p =>
            {
                var r = p.Trim().Split('/');
                var n = r[0].ParseDoubleSafe();
                var d = r.Length > 1 ? r[1].ParseDoubleSafe() : 1;
                return d == 0 ? 0 : n / d;
            }).ToArray();
            double degrees = 0;
            for (var i = 0; i < parts.Length && i < 3; i++)
                degrees += parts[i] / Math.Pow(60, i);
            return degrees;
        }

        /// <summary>
        /// Great-circle (haversine) distance in kilometres.
        /// </summary>
        public static double DistanceTo(GeoPosition from, GeoPosition to)
        {
            double Rad(double deg) => deg * Math.PI / 180;
            var dLat = Rad(to.Latitude - from.Latitude);
            var dLon = Rad(to.Longitude - from.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Rad(from.Latitude)) * Math.Cos(Rad(to.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EARTH_RADIUS_KM * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>
        /// Reads "lat lon [alt acc heading]" (numbers culture-invariant), the start of a geo
        /// answer; "|" and an address may follow. Null without two numbers.
        /// </summary>
        public static GeoPosition ToGeoPosition(this string value)
        {
            var numbers = PositionNumbers(value);
            if (numbers.Length < 2)
                return null;
            return new GeoPosition
            {
                Latitude = numbers[0],
                Longitude = numbers[1],
                Altitude = numbers.Length > 2 ? numbers[2] : 0,
                Accuracy = numbers.Length > 3 ? numbers[3] : 0,
                Heading = numbers.Length > 4 ? numbers[4] : 0,
            };
        }

        /// <summary>
        /// The address that follows the position numbers and a "|" in a geo answer
        /// ("lat lon alt acc heading|a|b|..."); null when there is none.
        /// </summary>
        public static GeoAddress ToGeoAddress(this string value)
        {
            var bar = value?.IndexOf('|') ?? -1;
            return bar < 0 ? null : GeoAddress.FromDataString(value.Substring(bar + 1));
        }

        static double[] PositionNumbers(string value) =>
            (value ?? string.Empty).Split('|')[0].Trim().Split(' ').Take(5).Select(t => t.ToDoubleOrNull()).TakeWhile(d => d.HasValue).Select(d => d.Value).ToArray();
    }
}

/*
 * A latitude/longitude pair with text conversions. It has two writers that use the shared format
 * culture, a parser for space-separated data strings, and a ToString that uses the current
 * culture.
 */
using Synotec.Common.Utils;
using System;

namespace Synotec.Common
{
    public class GeoPoint : ILatLng
    {
        /// <summary>
        /// NaN until set, so a GeoPoint made with the parameterless constructor holds no position.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;

        public GeoPoint() { }
        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public string ToLatLonString(char separator = ' ')
        {
            return string.Format(SharedUtils.FormatCulture, "{0}{1}{2}", Latitude, separator, Longitude);
        }

        public string ToLonLatString(char separator = ' ')
        {
            return string.Format(SharedUtils.FormatCulture, "{0}{1}{2}", Longitude, separator, Latitude);
        }

        /// <summary>
        /// Returns null rather than throwing on null, blank, single-token or non-numeric input. The
        /// first two space-separated tokens are latitude and then longitude, and extra tokens are
        /// ignored: "51.5 -0.12 10" gives 51.5, -0.12.
        /// </summary>
        public static GeoPoint FromDataString(string geoString)
        {
            if (!geoString.HasValue()) return null;

            string[] parts = geoString.Trim().Split(' ');
            if (!parts.HasValues() || parts.Length < 2)
                return null;

            double? lat = parts[0].ToDoubleOrNull();
            double? lon = parts[1].ToDoubleOrNull();
            if (!lat.HasValue || !lon.HasValue)
                return null;

            return new GeoPoint(lat.Value, lon.Value);
        }

        public override string ToString()
        {
            return $"{Latitude},{Longitude}";
        }
    }
}

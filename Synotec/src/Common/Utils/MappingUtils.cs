/*
 * Gathers map helpers: it builds tile and static-map image URLs, calls a geocoding service over
 * HTTP and deserializes its JSON into the LocationIQ types, converts distances into degrees of
 * latitude and longitude, and fits a map region around a set of points. CalculateRegion uses the
 * kilometer-to-degree conversions to enforce a minimum region size, and GetTileUrl uses
 * GetServerValue to pick a server subdomain. The classes after MappingUtils are data contracts
 * whose DataMember names match the JSON keys of geocoding and route responses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack.Text;
using NRosa.Xpath;
using ServiceStack.ServiceClient.Web;

namespace Synotec.Common.Utils
{
    public static class MappingUtils
    {
        public const string MAP_BASE_URL = "https://tile.thunderforest.com";


        /// <summary>
        /// Placeholders are filled by GetTileUrl: {0} server subdomain, {1} zoom, {2} x, {3} y.
        /// </summary>
        public const string MAPPING_URL = "https://{0}.tile.thunderforest.com/YOUR_STYLE_ID/{1}/{2}/{3}.png?apikey=YOUR_THUNDERFOREST_API_KEY";

        /// <summary>
        /// Appended to MAP_BASE_URL; {0},{1},{2} take longitude, latitude and zoom in that order,
        /// for a fixed 400x300 image.
        /// </summary>
        private const string STATIC_MAP_PATH =
          "/static/YOUR_STYLE_ID/{0},{1},{2}/400x300@2x.jpg80?apikey=YOUR_THUNDERFOREST_API_KEY";

        /// <summary>
        /// Returns null when either coordinate is exactly zero, so a point on the equator or prime
        /// meridian gets no image.
        /// </summary>
        public static string GetMapImageUrl(double lat, double lon, int zoomLevel = 15)
        {
            // Commas become dots so that cultures using a comma as the decimal separator still
            // yield a valid URL number.
            string szLat = lat.ToString().Replace(",", ".");
            string szLon = lon.ToString().Replace(",", ".");

            if (lat != 0 && lon != 0)
            {
                // Longitude goes first because the static path expects lon,lat,zoom.
                return string.Format(MAP_BASE_URL + STATIC_MAP_PATH, szLon, szLat, zoomLevel);
            }

            return null;
        }

        private const string LOCATIONIQ_GEOCODE_URL =
            "https://locationiq.org/v1/search.php?key=YOUR_LOCATIONIQ_API_KEY&format=json&addressdetails=1&q={0}";

        /// <summary>
        /// GetJsonFromUrl performs a blocking HTTP GET, and FromJson maps the JSON array onto
        /// LocationIQPlace objects; network or parse errors reach the caller through the rethrow.
        /// </summary>
        public static List<LocationIQPlace> Geocode(string query)
        {
            try
            {
                var geocodeUrl = SharedUtils.FormatSafe(LOCATIONIQ_GEOCODE_URL, query);
                var json = geocodeUrl.GetJsonFromUrl();
                return json.FromJson<List<LocationIQPlace>>();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private const string LOCATIONIQ_REVERSE_URL =
          "https://locationiq.org/v1/reverse.php?key=YOUR_LOCATIONIQ_API_KEY&format=json&addressdetails=1&zoom=18&lat={0}&lon={1}";

        /// <summary>
        /// Same flow as Geocode, but the URL carries a latitude and longitude at a fixed zoom of
        /// 18.
        /// </summary>
        public static List<LocationIQPlace> ReverseGeocode(double lat, double lon)
        {
            try
            {
                var geocodeUrl = SharedUtils.FormatSafe(LOCATIONIQ_REVERSE_URL, lat, lon);
                var json = geocodeUrl.GetJsonFromUrl();
                return json.FromJson<List<LocationIQPlace>>();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static string OSMTilesProvider => "Thunderforest";

        public static string OSMTilesAttribution => "Render by Thunderforest, © OpenStreetMap contributors";

        public static string OSMDirectionsAttribution => "Route by Scout, © OpenStreetMap contributors";

        /// <summary>
        /// The url must use the same placeholder order as MAPPING_URL; x and y are formatted as
        /// doubles, so fractional values appear in the URL as they stand.
        /// </summary>
        public static string GetTileUrl(string url, double x, double y, int zoom = 16)
        {
            string serverPart = GetServerValue(x, y);
            return string.Format(url, serverPart, zoom, x, y);
        }

        private static readonly string[] TILE_SERVERS = {"a", "b", "c"};

        /// <summary>
        /// The int cast happens before the modulus, e.g. x=5, y=3 gives (int)11 % 3 = 2, which
        /// selects "c"; max must not exceed the three entries of TILE_SERVERS.
        /// </summary>
        public static string GetServerValue(double x, double y, int max = 3)
        {
            int modulus = (int)(x + 2.0 * y) % max;
            return TILE_SERVERS[modulus];
        }

        /// <summary>
        /// Arc length over radius gives radians, which are then converted to degrees; 69.1 miles
        /// gives about 1.0 degree.
        /// </summary>
        public static double MilesToLatitudeDegrees(double miles)
        {
            var earthRadius = 3960.0; // in miles
            var radiansToDegrees = 180.0 / Math.PI;

            return (miles / earthRadius) * radiansToDegrees;
        }

        /// <summary>
        /// The radius of the latitude circle shrinks by cos(latitude), so at 60 degrees one degree
        /// spans about 34.6 miles, and the result grows without bound toward the poles.
        /// </summary>
        public static double MilesToLongitudeDegrees(double miles, double atLatitude)
        {
            var earthRadius = 3960.0; // in miles
            var degreesToRadians = Math.PI / 180.0;
            var radiansToDegrees = 180.0 / Math.PI;

            var r = earthRadius * Math.Cos(atLatitude * degreesToRadians);

            return (miles / r) * radiansToDegrees;
        }

        private static double EARTH_RADIUS_KILOMETERS = 6371.0;

        /// <summary>
        /// One degree of latitude spans 2π·6371/360 ≈ 111.19 km, so 2 km is about 0.018 degrees.
        /// </summary>
        public static double KilometersToLatitudeDegrees(double kilometers)
        {
            var distance = Math.PI * 2.0 * EARTH_RADIUS_KILOMETERS / 360.0;
            return kilometers / distance;
        }

        public static double KilometersToLongitudeDegrees(double kilometers, double atLatitude)
        {
            // The absolute value makes no difference to the result, since cosine is even; at 60
            // degrees one degree of longitude spans about 55.6 km.
            var latitudeRadians = Math.Abs(atLatitude * Math.PI / 180.0);
            var longitudeDistance = Math.PI * 2.0 * EARTH_RADIUS_KILOMETERS * Math.Cos(latitudeRadians) / 360.0;
            return kilometers / longitudeDistance;
        }

        /// <summary>
        /// Wraps the single point in a list so the bounding and minimum-size logic below applies
        /// unchanged.
        /// </summary>
        public static MapRegion CalculateRegion(ILatLng point, double minRegionKms)
        {
            return CalculateRegion(new List<ILatLng>()
      {
        point
      }, minRegionKms);
        }

        /// <summary>
        /// Elements are cast to ILatLng by the foreach, so elements of any other type throw
        /// InvalidCastException.
        /// </summary>
        public static MapRegion CalculateRegion(IEnumerable points, double minRegionKms = 2)
        {
            // The sentinels lie outside the valid ranges so the first point replaces all four;
            // with no points the deltas come out negative (-182 and -362), the center works out to
            // 0,0, and the steps below widen the region to exactly the minimum size around that
            // center.
            double maxLatitude = -91;
            double minLatitude = 91;
            double maxLongitude = -181;
            double minLongitude = 181;
            foreach (ILatLng ll in points)
            {
                if (ll.Latitude > maxLatitude) maxLatitude = ll.Latitude;
                if (ll.Latitude < minLatitude) minLatitude = ll.Latitude;
                if (ll.Longitude > maxLongitude) maxLongitude = ll.Longitude;
                if (ll.Longitude < minLongitude) minLongitude = ll.Longitude;
            }

            var region = new MapRegion
            {
                TopLeft = new GeoPoint(maxLatitude, minLongitude),
                BottomRight = new GeoPoint(minLatitude, maxLongitude),
                LatitudeDelta = maxLatitude - minLatitude,
                LongitudeDelta = maxLongitude - minLongitude
            };
            // The center is computed from the raw bounds, before any widening, and widening keeps
            // it fixed.
            region.Center = new GeoPoint
            {
                Latitude = minLatitude + region.LatitudeDelta / 2,
                Longitude = minLongitude + region.LongitudeDelta / 2
            };

            var minRegionLatitude = KilometersToLatitudeDegrees(minRegionKms);
            // The longitude minimum depends on the center latitude because degrees of longitude
            // narrow away from the equator.
            var minRegionLongitude = KilometersToLongitudeDegrees(minRegionKms, region.Center.Latitude);

            // Widening splits the missing span evenly between both edges; for a single point both
            // deltas are 0, so with 2 km the region becomes about 0.018 degrees of latitude tall.
            if (minRegionLatitude > region.LatitudeDelta)
            {
                var addedDelta = minRegionLatitude - region.LatitudeDelta;
                region.LatitudeDelta = minRegionLatitude;
                region.TopLeft.Latitude = region.TopLeft.Latitude + addedDelta / 2;
                region.BottomRight.Latitude = region.BottomRight.Latitude - addedDelta / 2;
            }
            if (minRegionLongitude > region.LongitudeDelta)
            {
                var addedDelta = minRegionLongitude - region.LongitudeDelta;
                region.LongitudeDelta = minRegionLongitude;
                region.TopLeft.Longitude = region.TopLeft.Longitude - addedDelta / 2;
                region.BottomRight.Longitude = region.BottomRight.Longitude + addedDelta / 2;
            }

            return region;
        }

        /// <summary>
        /// Zero is treated as unavailable rather than shown as "0 m"; negative values fall through
        /// to the meter format.
        /// </summary>
        public static string DistanceForDisplay(int distance, MeasurementType MeasurementType)
        {
            if (distance == 0) return AppStrings.Current.NotAvailable;

            float val = distance;
            // Imperial output is always in miles with two decimals, however short the distance.
            if (MeasurementType == MeasurementType.Imperial)
            {
                val = GeoUtils.MetersToMiles(val);
                return String.Format("{0:0.00} mi", val);
            }

            // The test is strict, so 1000 shows as "1000 m" while 1500 shows as "1.50 km".
            if (val > 1000)
            {
                val = val / 1000;
                return String.Format("{0:0.00} km", val);
            }

            return String.Format("{0} m", val);
        }

        /// <summary>
        /// Evaluates the formula, strips quotes, and if the result passes IsValidUrl, fetches the
        /// content at that URL and returns it instead of the URL.
        /// </summary>
        public static string EvaluateOverlayGeo(string OverlayGeo, Func<string, string> evalFormula)
        {
            string result = string.Empty;
            try
            {
                // A null evaluator, or one that returns null, leaves the result empty; exceptions
                // other than XPathException propagate.
                result = evalFormula?.Invoke(OverlayGeo) ?? result;
            }
            catch (XPathException)
            {
                result = OverlayGeo;
            }
            // Replace removes every apostrophe, not just the outer pair, so 'a'b' becomes ab.
            result = result.HasValue() && result.StartsWith("'") && result.EndsWith("'") ? result.Replace("'", "") : result;
            if (result.IsValidUrl())
            {
                // The client is disposed when the method returns; a null response keeps the URL
                // itself as the result.
                using var client = new JsonServiceClient {Timeout = new TimeSpan(0, 0, 10)};
                result = client.Get<string>(result) ?? result;
            }

            return result;
        }
    }

    [DataContract]
    public class LocationIQPlace
    {
        [DataMember(Name = "display_name")]
        public string DisplayName { get; set; }

        [DataMember(Name = "address")]
        public LocationIQAddress Address { get; set; }

        [DataMember(Name = "lat")]
        public double Lat { get; set; }

        [DataMember(Name = "lon")]
        public double Lon { get; set; }
    }

    [DataContract]
    public class LocationIQAddress
    {
        [DataMember(Name = "house_number")]
        public string HouseNumber { get; set; }

        [DataMember(Name = "road")]
        public string Road { get; set; }

        [DataMember(Name = "neighbourhood")]
        public string Neighbourhood { get; set; }

        [DataMember(Name = "suburb")]
        public string Suburb { get; set; }

        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "county")]
        public string County { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "postcode")]
        public string PostCode { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        [DataMember(Name = "country_code")]
        public string CountryCode { get; set; }
    }

    /// <summary>
    /// Route response contract: routes holds a features list whose entries each carry a geometry
    /// and attributes.
    /// </summary>
    [DataContract]
    public class ArcGisRouteResponse
    {
        [DataMember(Name = "routes")]
        public ArcGisRoutePoint Routes { get; set; }
    }

    [DataContract]
    public class ArcGisRoutePoint
    {
        [DataMember(Name = "features")]
        public List<ArcGisLegFeatures> Features { get; set; }
    }

    [DataContract]
    public class ArcGisLegFeatures
    {
        [DataMember(Name = "geometry")]
        public ArcGisRouteGeometry Geometry { get; set; }

        [DataMember(Name = "attributes")]
        public ArcGisRouteAttributes Attributes { get; set; }
    }

    [DataContract]
    public class ArcGisRouteAttributes
    {
        /// <summary>
        /// The JSON key names differ from the property names, so renaming a property is safe but
        /// changing the Name strings breaks deserialization.
        /// </summary>
        [DataMember(Name = "Total_Kilometers")]
        public double Distance { get; set; }

        [DataMember(Name = "Total_TravelTime")]
        public double Duration { get; set; }
    }

    [DataContract]
    public class ArcGisRouteGeometry
    {
        /// <summary>
        /// One array entry per path, each path a list of coordinate arrays.
        /// </summary>
        [DataMember(Name = "paths")]
        public List<double[]>[] Coordinates { get; set; }
    }
}

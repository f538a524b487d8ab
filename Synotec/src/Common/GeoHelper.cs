/*
 * Checks that a map tile URL template has the placeholders it needs and is otherwise a well-formed
 * URL.
 */
using Synotec.Common;
using Synotec.Common.Utils;
using ServiceStack;
using ServiceStack.Common;

namespace Synotec.Common
{

    public static class GeoHelper
    {
        public const string MAP_TILE_SOURCE_EXAMPLE_URL = "https://tile.openstreetmap.org/{z}/{x}/{y}.png";

        /// <summary>
        /// All of {z}, {x} and {y} must appear. The braces are stripped before the URL check, so
        /// the placeholders are checked as plain path text such as /z/x/y.png.
        /// </summary>
        public static bool IsValidMapTileSourceUrl(this string url)
        {
            if (url.IsNullOrEmpty()) return false;
            if (!url.Contains("{z}") || !url.Contains("{x}") || !url.Contains("{y}")) return false;
            return url.ReplaceAll("{", "").ReplaceAll("}", "").IsValidUrl();
        }
    }
}

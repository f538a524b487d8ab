/*
 * Supplies 256×256 map tiles from one URL template shared by all instances, filling in {z}, {x}
 * and {y}; for z=3, x=2, y=5, ".../{z}/{x}/{y}.png" becomes ".../3/2/5.png".
 */
using Android.Gms.Maps.Model;
using Java.Net;

namespace Synotec.Droid
{
    public class CustomTileProvider : UrlTileProvider
    {
        public static string MapTileUrl;

        public CustomTileProvider() : base(256, 256) { }

        public static void SetCustomTilesUrl(string url)
        {
            CustomTileProvider.MapTileUrl = url;
        }

        public override URL GetTileUrl(int x, int y, int z)
        {
            return new URL(MapTileUrl.Replace("{z}", z.ToString()).Replace("{x}", x.ToString()).Replace("{y}", y.ToString()));
        }
    }
}

/*
 * A map cluster item that holds a geographic point, a data index, an icon colour and marker text,
 * and the clustering library places it through Position. DataIndicesAtSamePoint counts the items
 * that share this exact point, and CustomClusterRenderer overwrites it whenever it decides on
 * clustering.
 */
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.Clustering;
using Synotec.Common;

namespace Synotec.Droid
{
    public class ClusterItem : Java.Lang.Object, IClusterItem
    {
        public GeoPoint Point { get; set; }
        public int DataIndex { get; set; }
        public string IconColor { get; set; }
        public int DataIndicesAtSamePoint { get; set; }

        /// <summary>
        /// Built again from Point on each read, so changing Point moves the item.
        /// </summary>
        public LatLng Position => new LatLng(Point.Latitude, Point.Longitude);

        public string Snippet { get; set; }

        public string Title { get; set; }

        public ClusterItem() : base()
        {
            this.Point = new GeoPoint(0, 0);
        }

        public ClusterItem(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
            this.Point = new GeoPoint(0, 0);
        }

        public ClusterItem(double lat, double lng)
        {
            Point = new GeoPoint(lat, lng);
            DataIndicesAtSamePoint = 0;
        }

        public void IncreaseMarkerCountAtPoint()
        {
            DataIndicesAtSamePoint++;
        }
    }
}

/*
 * Draws Google Maps markers for clustered points. A single item gets a circular icon tinted with
 * its own colour and labelled with how many data indices share its position; a cluster has the
 * same shared circle recoloured to ClusterBackground before the base renderer draws it. The one
 * ShapeDrawable, circleBackground, sits inside the icon generator's background, so its paint
 * colour must be set just before each icon is made. ClusterItem holds a point and a
 * comma-delimited string of the data indices found at that point.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.Clustering;
using Android.Gms.Maps.Utils.Clustering.View;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Utils.UI;
using Android.Graphics.Drawables.Shapes;
using Synotec.Common;
using Synotec.Droid.Utils;
using Color = Android.Graphics.Color;

namespace Synotec.Droid.Activities
{
    public class CustomClusterRenderer : DefaultClusterRenderer
    {
        private float density;

        public Color ClusterBackground
        {
            get;
            set;
        }
        public IconGenerator markerIcons
        {
            get;
            set;
        }

        public ShapeDrawable circleBackground { get; set; }

        /// <summary>
        /// Icon cache keyed by item, so an item that is rendered again reuses its first bitmap
        /// instead of building a new one.
        /// </summary>
        private Dictionary<ClusterItem, BitmapDescriptor> icons = new Dictionary<ClusterItem, BitmapDescriptor>();

        public CustomClusterRenderer(Android.Content.Context context, GoogleMap map, ClusterManager mgr) : base(context, map, mgr)
        {
            density = context.Resources.DisplayMetrics.Density;

            markerIcons = new IconGenerator(context);

            markerIcons.SetTextAppearance(1);

            // This must run before any rendering, because it assigns circleBackground, which the
            // render callbacks recolour.
            markerIcons.SetBackground(makeIconClusterBackground(1));
        }
        protected LayerDrawable makeIconClusterBackground(int borderWidth)
        {
            circleBackground = new ShapeDrawable(new OvalShape());
            circleBackground.Paint.Color = Color.Gray;


            ShapeDrawable border = new ShapeDrawable(new OvalShape());
            border.Paint.Color = Color.Black;

            LayerDrawable drawable = new LayerDrawable(new Drawable[] { border, circleBackground });
            int borderWidthPixels = (int)(density * borderWidth);
            // Layer 1 is the grey fill. Insetting it by the border width leaves the black oval
            // showing as a ring; for example, density 2 and width 1 give a 2-pixel ring.
            drawable.SetLayerInset(1, borderWidthPixels, borderWidthPixels, borderWidthPixels, borderWidthPixels);

            return drawable;
        }

        protected override void OnBeforeClusterItemRendered(Java.Lang.Object p0, MarkerOptions p1)
        {
            var item = p0 as ClusterItem;

            string iconColour =  item.IconColor;
            // Recolouring the shared fill here changes the background that MakeIcon draws with,
            // because that drawable sits inside the generator's background.
            circleBackground.Paint.Color = iconColour.ToColor();

            var indices = item.GetDataIndicesForThisPoint();

            BitmapDescriptor markerDescriptor = null;
            if (!icons.ContainsKey(item))
            {
                markerDescriptor = GetMarkerIcon(iconColour, indices.Count);
                icons.Add(item, markerDescriptor);
            }
            else
            {
                markerDescriptor = icons[item];
            }
            p1.SetIcon(markerDescriptor);
        }

        protected override void OnClusterItemRendered(Java.Lang.Object p0, Marker p1)
        {
        }
        protected override void OnBeforeClusterRendered(ICluster p0, MarkerOptions p1)
        {
            circleBackground.Paint.Color = ClusterBackground;
            base.OnBeforeClusterRendered(p0, p1);
        }

        public BitmapDescriptor GetMarkerIcon(string color, int count)
        {
            float[] hsv = new float[3];
            Color.ColorToHSV(Color.ParseColor(color), hsv);
            
            // A count of 0 or 1 leaves the label empty, while a count of 3 shows "3".
            return BitmapDescriptorFactory.FromBitmap(markerIcons.MakeIcon(count > 1 ? count.ToString() : ""));
        }
    }

    public class ClusterItem : Java.Lang.Object, IClusterItem
    {
        public ClusterItem() { }
        public ClusterItem(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
        public GeoPoint Point { get; set; }
        public int DataIndex { get; set; }
        public string IconColor { get; set; }
        public string DataIndicesAtSamePoint { get; set; }
        public void AddDataIndexAtSamePoint(int p0)
        {
            // Searching for the index wrapped in commas, such as ",7," in ",4,7,", keeps
            // duplicates out. This needs the string to be initialised first, as the coordinate
            // constructor does.
            if (!DataIndicesAtSamePoint.Contains("," + p0.ToString() + ","))
                DataIndicesAtSamePoint += p0.ToString() + ",";
        }

        public LatLng Position
        {
            get { return new LatLng(Point.Latitude, Point.Longitude); }
        }

        public ClusterItem(double lat, double lng)
        {
            Point = new GeoPoint(lat, lng);
            DataIndicesAtSamePoint = ",";
        }

        public List<int> GetDataIndicesForThisPoint()
        {
            try
            {
                // Splitting ",4,7," gives empty pieces at both ends, which are dropped before
                // parsing, giving [4, 7]. A lone "," gives an empty list. A null or unparsable
                // string falls back to DataIndex alone.
                return DataIndicesAtSamePoint.Split(',').Where(s => !string.IsNullOrEmpty(s)).Select(int.Parse).ToList();
            }
            catch (Exception)
            {
                return new List<int>() { this.DataIndex };
            }
        }
    }
}

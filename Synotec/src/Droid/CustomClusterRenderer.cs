/*
 * Customises map marker clustering: from zoom 14 upward items never cluster, and below that any
 * cluster of two or more items is drawn as a cluster. While deciding, it counts the items at each
 * exact coordinate and stores that count on every item, and the item's icon shows it as a number.
 * One IconGenerator draws all icons over a shared circular background whose fill is recoloured
 * just before each item or cluster is rendered. Each item's icon is built once and cached.
 */
using Android.Content;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.Clustering;
using Android.Gms.Maps.Utils.Clustering.View;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Gms.Maps.Utils.UI;
using Synotec.Droid.Utils;
using System.Collections.Generic;
using System;
using Java.Lang;

namespace Synotec.Droid
{
    public class CustomClusterRenderer : DefaultClusterRenderer
    {

        public Color ClusterBackground { get; set; }
        public IconGenerator MarkerIcons { get; set; }
        public ShapeDrawable CircleBackground { get; set; }

        float _density;

        float _currentZoomLevel;

        /// <summary>
        /// Icons are cached per item, so an item's count is read only the first time it is
        /// rendered.
        /// </summary>
        Dictionary<ClusterItem, BitmapDescriptor> _icons = new Dictionary<ClusterItem, BitmapDescriptor>();

        public CustomClusterRenderer(Context context, GoogleMap map, ClusterManager mgr) : base(context, map, mgr)
        {
            // Must be set before MakeIconClusterBackground runs, because the border inset is
            // computed from it.
            _density = context.Resources.DisplayMetrics.Density;
            MarkerIcons = new IconGenerator(context);
            MarkerIcons.SetTextAppearance(1);
            MarkerIcons.SetBackground(this.MakeIconClusterBackground(1));
        }

        public void SetZoom(float newZoom)
        {
            _currentZoomLevel = newZoom;
        }

        protected override bool ShouldRenderAsCluster(ICluster cluster)
        {

            var lookup = new Dictionary<string, int>();

            foreach (ClusterItem item in cluster.Items)
            {
                int count;
                // Coordinates are keyed as "longitude latitude" text, so only identical values
                // count as the same point.
                if (lookup.TryGetValue(item.Point.Longitude.ToString() + " " + item.Point.Latitude.ToString(), out count))
                {
                    lookup[item.Point.Longitude.ToString() + " " + item.Point.Latitude.ToString()] = ++count;
                }
                else
                {
                    lookup.Add(item.Point.Longitude.ToString() + " " + item.Point.Latitude.ToString(), 1);
                }
            }
            foreach (ClusterItem item in cluster.Items)
            {
                item.DataIndicesAtSamePoint = lookup[item.Point.Longitude.ToString() + " " + item.Point.Latitude.ToString()];
            }

            // The zoom comes from SetZoom; at 14 or closer every item is drawn as its own marker,
            // yet the counts above are still updated.
            if( this._currentZoomLevel >= 14)
            {
                return false;
            }
            else if( cluster.Items.Count > 1 )
            {
                return true;
            }
            return base.ShouldRenderAsCluster(cluster);
        }

        public override Marker GetMarker(Java.Lang.Object p0)
        {
            var marker = base.GetMarker(p0);

            // The marker's Tag carries DataIndex, so a marker can be traced back to its data
            // entry.
            marker.Tag = (p0 as ClusterItem).DataIndex;
            marker.Title = (p0 as ClusterItem).Title;
            marker.Snippet = (p0 as ClusterItem).Snippet;

            return marker;
        }

        protected LayerDrawable MakeIconClusterBackground(int borderWidth)
        {

            CircleBackground = new ShapeDrawable(new OvalShape());
            CircleBackground.Paint.Color = Color.Gray;

            ShapeDrawable outline = new ShapeDrawable(new OvalShape());
            outline.Paint.Color = Color.Black; // Border color
            
            LayerDrawable background = new LayerDrawable(new Drawable[] { outline, CircleBackground });
            // For example, a 1-unit border at density 2 insets the fill by 2 px, which leaves a 2
            // px black ring.
            int strokeWidthInPx = (int)(_density * borderWidth);
            background.SetLayerInset(1, strokeWidthInPx, strokeWidthInPx, strokeWidthInPx, strokeWidthInPx);
            return background;
        }

        protected override void OnBeforeClusterItemRendered(Java.Lang.Object p0, MarkerOptions p1)
        {
            var item = p0 as ClusterItem;
            var iconColor = item.IconColor;
            // CircleBackground is the fill layer of the generator's background, so setting its
            // colour here colours the icon built next.
            CircleBackground.Paint.Color = DroidUtils.ToColor(iconColor);

            BitmapDescriptor markerDescriptor = null;
            if (!_icons.ContainsKey(item))
            {
                markerDescriptor = GetMarkerIcon(item.DataIndicesAtSamePoint);
                _icons.Add(item, markerDescriptor);
            }
            else
            {
                markerDescriptor = _icons[item];
            }

            p1.SetIcon(markerDescriptor);
        }

        protected override void OnClusterItemRendered(Java.Lang.Object p0, Marker p1)
        {
        }

        protected override void OnBeforeClusterRendered(ICluster p0, MarkerOptions p1)
        {
            CircleBackground.Paint.Color = this.ClusterBackground;
            base.OnBeforeClusterRendered(p0, p1);
        }

        protected override int GetColor(int clusterSize)
        {
            // Every cluster gets the same colour, whatever its size.
            return (int)this.ClusterBackground;
        }

        public BitmapDescriptor GetMarkerIcon(int count)
        {
            // A count of 0 or 1 shows no text and 3 shows "3"; the bitmap is scaled to a square
            // whose side is the icon's height.
            var count_text = count <= 1 ? string.Empty : string.Empty + count.ToString();
            Bitmap icon = MarkerIcons.MakeIcon(count_text);
            return BitmapDescriptorFactory.FromBitmap(Bitmap.CreateScaledBitmap(icon, icon.Height / 1, icon.Height / 1, false));
        }

        protected override string GetClusterText(int bucket)
        {
            return bucket.ToString();
        }

        protected override int GetBucket(ICluster cluster)
        {
            // Using the exact size as the bucket makes the cluster label the exact item count.
            return cluster.Size;
        }
    }
}

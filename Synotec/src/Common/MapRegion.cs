namespace Synotec.Common
{
    /// <summary>
    /// Plain holder; nothing here keeps the corners, Center and the deltas consistent with each
    /// other.
    /// </summary>
    public class MapRegion
    {
        public GeoPoint TopLeft { get; set; }
        public GeoPoint BottomRight { get; set; }
        public GeoPoint Center { get; set; }
        public double LatitudeDelta { get; set; }
        public double LongitudeDelta { get; set; }
    }
}

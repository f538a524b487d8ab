/*
 * Request and response types for GET /mobile/v2/maprouting: a route type and source and
 * destination geo strings go in, and HasRoute, Time, Distance and way points come back.
 */
using System.Collections.Generic;
using ServiceStack.ServiceInterface.ServiceModel;

namespace Synotec.Common.ServiceModel.Mobile
{
    [Route("/mobile/v2/maprouting", "GET")]
    public class MapRoutingTx
    {
        public string AccessKey { get; set; }
        public MapRouteType RouteType { get; set; }
        public string SourceGeoString { get; set; }
        public string DestinationGeoString { get; set; }

    }

    public class MapRoutingResponse
    {
        public bool HasRoute { get; set; }
        public int Time { get; set; }
        public int Distance { get; set; }
        public List<GeoPoint> RouteWayPoints { get; set; }
    }
}

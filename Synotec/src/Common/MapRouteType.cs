/*
 * Five route kinds: three car variants, then pedestrian and bicycle; CarShortest is the default.
 */
namespace Synotec.Common
{
    public enum MapRouteType
    {
        CarShortest,
        CarFastest,
        CarEfficient,
        Pedestrian,
        Bicycle
    }
}

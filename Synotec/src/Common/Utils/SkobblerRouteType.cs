/*
 * Enumerates five route types: three car variants, then pedestrian and bicycle.
 */
namespace Synotec.Common.Utils
{
    public enum SkobblerRouteType
    {
        carShortest,
        carFastest,
        carEfficient,
        pedestrian,
        bicycle,
    }
}

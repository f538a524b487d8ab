/*
 * Lists the eight compass directions clockwise from North, with values 0 to 7.
 */
namespace Synotec.Common
{
    public enum GeoDirection
    {
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest
    }
}

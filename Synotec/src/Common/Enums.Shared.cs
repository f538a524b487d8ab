/*
 * Declares the map display styles; an unset value defaults to Standard.
 */
namespace Synotec.Common
{
    public enum GeoMapType
    {
        Standard,
        Satellite,
        Hybrid,
        Custom
    }
}

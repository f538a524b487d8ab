/*
 * Diagonal 0, the default, then Horizontal 1 and Vertical 2.
 */
namespace Synotec.Mobile.Utils
{
    public enum StretchTransform
    {
        Diagonal,
        Horizontal,
        Vertical
    }
}

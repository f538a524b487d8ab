/*
 * Left 0, Top 1, Right 2, Bottom 3; the order runs clockwise from left.
 */
namespace Synotec.Mobile.UI
{
    public enum Position
    {
        Left,
        Top,
        Right,
        Bottom
    }
}

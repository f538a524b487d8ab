/*
 * Left 0, Middle 1, Right 2; Left is the default.
 */
namespace Synotec.Mobile.UI
{
    public enum Align
    {
        Left,
        Middle,
        Right
    }
}

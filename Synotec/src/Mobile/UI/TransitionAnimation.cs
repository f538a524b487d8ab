/*
 * Left 0, Right 1, Fade 2; Left is the default.
 */
namespace Synotec.Mobile.UI
{
    public enum TransitionAnimation
    {
        Left,
        Right,
        Fade
    }
}

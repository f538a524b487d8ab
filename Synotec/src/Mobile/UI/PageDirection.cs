/*
 * None 0, Left 1, Right 2; None is the default.
 */
namespace Synotec.Mobile.UI
{
    public enum PageDirection 
    {
        None,
        Left,
        Right
    }
}

/*
 * NoWrap at 0 is the default; Wrap is 1 and WrapReverse is 2.
 */
namespace Synotec.Mobile.UI
{
    public enum FlexWrap
    {
        NoWrap,
        Wrap,
        WrapReverse
    }
}

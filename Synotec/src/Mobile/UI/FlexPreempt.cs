/*
 * None at 0 is the default; the recursive variants are declared before the plain ones.
 */
namespace Synotec.Mobile.UI
{
    public enum FlexPreempt
    {
        None,
        ChildrenRecurse,
        SelfRecurse,
        Children,
        Self
    }
}

/*
 * None at 0, the default, or End at 1.
 */
namespace Synotec.Mobile.UI
{
    public enum Trimming
    {
        None,
        End
    }
}

/*
 * Visible 0, the default, then Cloaked 1 and Gone 2.
 */
namespace Synotec.Mobile.UI
{
    public enum Visibility
    {
        Visible,
        Cloaked,
        Gone
    }
}

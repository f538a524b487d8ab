/*
 * Same members as Mobile.UI PageDirection, but a distinct type with no implicit conversion.
 */
namespace Synotec.Mobile.Presenters.FormWidgets
{
    public enum PageDirection 
    {
        None,
        Left,
        Right
    }
}

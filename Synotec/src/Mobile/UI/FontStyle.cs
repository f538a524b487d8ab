/*
 * Normal 0, Bold 1, Italic 2; Normal is the default.
 */
namespace Synotec.Mobile.UI
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic
    }
}

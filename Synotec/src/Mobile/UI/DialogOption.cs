/*
 * Four dialog choices, Option1 at 0 through Option4 at 3.
 */
namespace Synotec.Mobile.UI
{
    public enum DialogOption
    {
        Option1,
        Option2,
        Option3,
        Option4
    }
}

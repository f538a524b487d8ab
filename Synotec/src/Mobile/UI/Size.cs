/*
 * Medium, Small and Large match the ScreenDesignFieldSize values; NavBar adds 3.
 */
namespace Synotec.Mobile.UI
{
    public enum Size
    {
        Medium,
        Small,
        Large,
        NavBar
    }
}

/*
 * Holds two enums: page directions with None first, and string formats ending in Custom.
 */
namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public enum PageDirection
    {
        None,
        Left,
        Right,
    }

    public enum StringFormat
    {
        None,
        EmailAddress,
        LocalPhone,
        InternationalPhone,
        WebAddress,
        Custom,
    }
}

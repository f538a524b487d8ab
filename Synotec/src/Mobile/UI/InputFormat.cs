/*
 * Nine input formats; None is 0, and Custom is last at 8.
 */
namespace Synotec.Mobile.UI
{
    public enum InputFormat
    {
        None,
        EmailAddress,
        LocalPhone,
        InternationalPhone,
        WebAddress,
        PinNumber,
        Decimal,
        Integer,
        Custom
    }
}

/*
 * Enumerates two numeric input filter kinds: Integer and Decimal.
 */
namespace Synotec.Droid.Widgets
{
    public enum NumericInputFilterType
    {
        Integer,
        Decimal,
    }
}

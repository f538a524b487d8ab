/*
 * Six display slots for a row; default(RowDisplayPosition) is None.
 */
namespace Synotec.Common
{
    public enum RowDisplayPosition
    {
        None,
        Title,
        TitleRight,
        SubLeft,
        SubRight,
        Thumb
    }
}

/*
 * Row 0, RowReverse 1, Column 2, ColumnReverse 3; Row is the default.
 */
namespace Synotec.Mobile.UI
{
    public enum FlexDirection
    {
        Row,
        RowReverse,
        Column,
        ColumnReverse
    }
}

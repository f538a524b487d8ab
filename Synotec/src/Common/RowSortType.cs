/*
 * default(RowSortType) is Asc, not None, because Asc is declared first.
 */
namespace Synotec.Common
{
    public enum RowSortType
    {
        Asc,
        Desc,
        None,
    }
}

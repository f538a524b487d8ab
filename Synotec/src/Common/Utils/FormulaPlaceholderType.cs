/*
 * Three placeholder kinds: This 0, Target 1, ThisDollar 2.
 */
namespace Synotec.Common.Utils
{
    public enum FormulaPlaceholderType
    {
        This,
        Target,
        ThisDollar
    }
}

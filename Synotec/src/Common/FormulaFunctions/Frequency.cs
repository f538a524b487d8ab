/*
 * Explicit values are 1, 2 and 4; default(Frequency) is 0, which no member names.
 */
namespace Synotec.Common.FormulaFunctions
{
    public enum Frequency
    {
        Annual = 1,
        SemiAnnual = 2,
        Quarterly = 4
    }
}

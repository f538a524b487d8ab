/*
 * Five day-count conventions numbered 0 to 4; UsPsa30_360 is 0 and the default.
 */
namespace Synotec.Common.FormulaFunctions
{
    public enum DayCountBasis
    {
        UsPsa30_360,
        ActualActual,
        Actual360,
        Actual365,
        Europ30_360
    }
}

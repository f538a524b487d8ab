/*
 * Two payment timings; EndOfPeriod is 0, so it is the default.
 */
namespace Synotec.Common.FormulaFunctions
{
    public enum PaymentDue
    {
        EndOfPeriod,
        BeginningOfPeriod
    }
}

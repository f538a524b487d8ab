/*
 * Two calculation methods; FromFirstToSettlement is 0 and so the default value.
 */
namespace Synotec.Common.FormulaFunctions
{
    public enum AccrIntCalcMethod
    {
        FromFirstToSettlement,
        FromIssueToSettlement
    }
}

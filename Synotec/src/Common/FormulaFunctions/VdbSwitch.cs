/*
 * Values run opposite to declaration order: SwitchToStraightLine is 0 and so the default.
 */
namespace Synotec.Common.FormulaFunctions
{
    public enum VdbSwitch
    {
        DontSwitchToStraightLine = 1,
        SwitchToStraightLine = 0
    }
}

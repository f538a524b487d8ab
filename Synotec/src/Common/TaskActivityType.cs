/*
 * Three activity kinds; FillOutForm is 0 and the default.
 */
namespace Synotec.Common
{
    public enum TaskActivityType
    {
        FillOutForm,
        ReadDoc,
        Instruction
    }
}

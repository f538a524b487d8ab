/*
 * Inline 0, PageChange 1, EndOfForm 2; Inline is the default.
 */
namespace NRosa.Core.Model
{
    public enum ValidationMode
    {
        Inline,
        PageChange,
        EndOfForm
    }
}

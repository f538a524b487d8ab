/*
 * Info 0, Warning 1, Error 2; Info is the default.
 */
namespace Synotec.Mobile.Models
{
    public enum ValidationLevel
    {
        Info,
        Warning,
        Error
    }
}

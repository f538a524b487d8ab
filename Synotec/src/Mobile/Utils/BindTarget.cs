/*
 * Eleven bind targets; None is last at 10, so the default is Text.
 */
namespace Synotec.Mobile.Utils
{
    public enum BindTarget
    {
        Text,
        Date,
        Time,
        Caption,
        Hint,
        Enabled,
        Command, 
        Visible, 
        Valid, 
        ImagePath,
        None
    }
}

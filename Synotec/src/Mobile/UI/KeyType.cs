/*
 * A single member, Enter, with value 0.
 */
namespace Synotec.Mobile.UI
{
    public enum KeyType
    {
        Enter
    }
}

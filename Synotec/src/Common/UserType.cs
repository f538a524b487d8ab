/*
 * Four user types; Full is 0, so default(UserType) is Full.
 */
namespace Synotec.Common
{
    public enum UserType
    {
        Full,
        Premium,
        Standard,
        Edge
    };
}

/*
 * Numbering starts at Stretch = 1, so Auto is 8, and default(FlexAlign), which is 0, names no
 * member.
 */
namespace Synotec.Mobile.UI
{
    public enum FlexAlign
    {
        Stretch = 1,
        Center,
        Start,
        End,
        SpaceBetween,
        SpaceAround,
        SpaceEvenly,
        Auto
    }
}

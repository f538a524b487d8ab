/*
 * Five screen kinds; Form is 0, so default(ScreenType) is Form.
 */
namespace Synotec.Common.ServiceModel.Screens
{
    public enum ScreenType
    {
        Form,
        Listing,
        Detail,
        IconBoard,
        Mapping
    };
}

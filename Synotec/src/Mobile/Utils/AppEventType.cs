/*
 * Ten app event kinds numbered 0 to 9; UserAction is the default.
 */
namespace Synotec.Mobile.Utils
{
    public enum AppEventType
    {
        UserAction,
        SystemAction,
        WaitForPresenter,
        UIControlState,
        StateDump, 
        UserLogin, 
        CurrentPresenterMethodCall, 
        HotDataCall, 
        GeoCapture, 
        DeviceInfo
    }
}

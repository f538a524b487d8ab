/*
 * Two sounds: ScannerBeep at 0, the default, and Error at 1.
 */
namespace Synotec.Mobile.Abstraction
{
    public enum DeviceSound
    {
        ScannerBeep,
        Error
    }
}

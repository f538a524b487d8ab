/*
 * Receives a ZXing scan result and reports whether handling is underway.
 */
namespace Synotec.Droid
{
    internal interface IHandleBarcodeResult
    {
        void HandleResult(ZXing.Result result);
        bool IsHandlingResult { get; }
    }
}

/*
 * One read-write flag telling whether external data is still awaited.
 */
namespace Synotec.Mobile.Presenters.FormWidgets
{
    public interface IGetsExternalData
    {
        bool IsWaitingForData { get; set; }
    }
}

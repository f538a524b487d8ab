/*
 * Exposes one settable IsWaitingForData flag.
 */
namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public interface IGetsExternalData
    {
        bool IsWaitingForData { get; set; }
    }
}

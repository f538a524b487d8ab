/*
 * Four transfer states; Pending is 0, so it is the default.
 */
namespace Synotec.Mobile.Models
{
    public enum TransferStatus
    {
        Pending,
        InProgress,
        Complete,
        Error
    }
}

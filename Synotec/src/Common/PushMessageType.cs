/*
 * Explicit values pin Notice to 0 and Task to 1 regardless of declaration order.
 */
namespace Synotec.Common
{
    public enum PushMessageType
    {
        Notice = 0,
        Task = 1
    }
}

/*
 * Schedule takes an optional delay in milliseconds, null when omitted; Cancel takes none.
 */
namespace Synotec.Common
{
    public interface IScheduler
    {
        void Schedule(int? delayMs = null);
        void Cancel();
    }
}

/*
 * Rate-limits events per instance: TryEnter admits the first call and then any call more than
 * intervalMs after the last admitted one, which alone restarts the window; the static
 * DisableThrottling admits all calls.
 */
using System;

namespace Synotec.Mobile.UI
{
    public class EventThrottler
    {
        public static bool DisableThrottling { get; set; } = false;
        const int DEFAULT_THROTTLE_INTERVAL_MS = 500;
        long LastEventTicks { get; set; } = -1;

        public bool TryEnter(int intervalMs = DEFAULT_THROTTLE_INTERVAL_MS)
        {
            if (DisableThrottling)
                return true;

            bool result = LastEventTicks == -1 ||
                TimeSpan.FromTicks(Common.CoreTime.UtcNow.Ticks - LastEventTicks).TotalMilliseconds > intervalMs;
            if (result)
                LastEventTicks = Common.CoreTime.UtcNow.Ticks;

            return result;
        }
    }
}

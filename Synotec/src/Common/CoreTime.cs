/*
 * Central clock whose readings can be swapped through two shared static delegates, so time can be
 * pinned; Now prefers the local resolver, then the UTC resolver converted to local time, then the
 * system clock.
 */
using System;

namespace Synotec.Common
{
    public static class CoreTime
    {
        public static Func<DateTime> UtcDateTimeResolver;
        public static Func<DateTime> LocalDateTimeResolver;

        public static DateTime Now => LocalDateTimeResolver != null
                ? LocalDateTimeResolver()
                : UtcDateTimeResolver != null
                ? UtcDateTimeResolver().ToLocalTime()
                : DateTime.Now;

        public static DateTime UtcNow => UtcDateTimeResolver != null
                ? UtcDateTimeResolver()
                : DateTime.UtcNow;

        public static DateTime Today => Now.Date;

        /// <summary>
        /// Resets both resolvers, so later readings fall back to the system clock.
        /// </summary>
        public static void ClearResolvers()
        {
            LocalDateTimeResolver = null;
            UtcDateTimeResolver = null;
        }
    }
}

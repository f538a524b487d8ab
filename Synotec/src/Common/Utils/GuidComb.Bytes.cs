using System;

namespace Synotec.Common.Utils
{
    public static partial class GuidComb
    {
        /// <summary>
        /// The inverse of DateTimeToBytes: big-endian day count since 1900-01-01 UTC, then the
        /// time of day in 1/300 s.
        /// </summary>
        private static DateTime BytesToDateTime(byte[] bytes)
        {
            var daysBytes = new byte[2];
            var timeBytes = new byte[4];
            Array.Copy(bytes, 0, daysBytes, 0, 2);
            Array.Copy(bytes, 2, timeBytes, 0, 4);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(daysBytes);
                Array.Reverse(timeBytes);
            }

            var days = BitConverter.ToUInt16(daysBytes, 0);
            var ticks = BitConverter.ToInt32(timeBytes, 0);
            return MINDATETIME.AddDays(days).AddMilliseconds(ticks / TICKSMS);
        }
    }
}

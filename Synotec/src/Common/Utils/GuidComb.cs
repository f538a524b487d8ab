/*
 * Builds GUIDs whose last six bytes hold a timestamp, keeping the other ten bytes from a supplied
 * or fresh random GUID, and reads that timestamp back. Each overload of New fills in a new GUID or
 * CoreTime.UtcNow for an omitted argument and ends in New(Guid, DateTime); GetTimestamp copies the
 * same six bytes out and passes them to BytesToDateTime.
 */
using System;

namespace Synotec.Common.Utils
{
    public static partial class GuidComb
    {
        private const double TICKSDAY = 25920000.0;
        private const double TICKSMS = 300.0 / 1000.0;
        private const int EMBEDINDEX = 10;
        private const int NUMDATEBYTES = 6;

        private static readonly DateTime MINDATETIME = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static Guid New()
        {
            return New(Guid.NewGuid(), CoreTime.UtcNow);
        }

        public static Guid New(Guid value)
        {
            return New(value, CoreTime.UtcNow);
        }

        public static Guid New(DateTime timestamp)
        {
            return New(Guid.NewGuid(), timestamp);
        }

        public static Guid New(Guid value, DateTime timestamp)
        {
            var g = value.ToByteArray();
            // ToByteArray gives 16 bytes, so bytes 10 to 15, the final six, are overwritten with
            // two day bytes followed by four time-of-day bytes.
            Array.Copy(DateTimeToBytes(timestamp), 0, g, EMBEDINDEX, NUMDATEBYTES);

            return new Guid(g);
        }

        private static byte[] DateTimeToBytes(DateTime timestamp)
        {
            // Time of day is counted at 0.3 units per millisecond: at 12:00:00, 43,200,000 ms
            // becomes 12,960,000.
            var msPerHundredth = (int)(timestamp.TimeOfDay.TotalMilliseconds * TICKSMS);
            // Whole days since 1 January 1900 UTC, with the fraction dropped by the cast, are
            // stored in two bytes.
            var days = (ushort)(timestamp - MINDATETIME).TotalDays;
            var timestampBytes = BitConverter.GetBytes(msPerHundredth);
            var daysBytes = BitConverter.GetBytes(days);

            // BitConverter writes in machine order, so on little-endian machines the bytes are
            // reversed to put the most significant byte first.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(daysBytes);
                Array.Reverse(timestampBytes);
            }

            var s = new byte[NUMDATEBYTES];
            Array.Copy(daysBytes, 0, s, 0, 2);
            Array.Copy(timestampBytes, 0, s, 2, 4);

            return s;
        }

        public static DateTime GetTimestamp(Guid comb)
        {
            var b = comb.ToByteArray();
            var s = new byte[NUMDATEBYTES];
            Array.Copy(b, EMBEDINDEX, s, 0, NUMDATEBYTES);

            return BytesToDateTime(s);
        }
    }
}

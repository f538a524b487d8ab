/*
 * Collects DateTime helpers: fixed UTC sentinel instants, calendar comparisons at a chosen
 * precision, clamping and normalising of incoming times, timezone offsets in minutes, ISO 8601
 * text formats and truncation. The equality comparisons chain, each finer one calling the next
 * coarser one. No comparison converts between kinds; each compares components as stored. Several
 * methods read the current time from CoreTime.UtcNow.
 */
using Synotec.Common.Utils;
using ServiceStack;
using System;
using System.Globalization;

namespace Synotec.Common.Utils
{
    public static class DateUtils
    {
        /// <summary>
        /// These are sentinel bounds used below. NormaliseSSDateToUTC clamps into [LongAgo,
        /// EndOfTime]. HasHappened treats anything at or before SystemStart as not happened, which
        /// includes Never and IrrelevantDateTime.
        /// </summary>
        public static readonly DateTime EndOfTime = new DateTime(2049, 12, 1, 0, 0, 1, DateTimeKind.Utc);
        public static readonly DateTime SystemStart = new DateTime(2012, 1, 1, 0, 0, 1, DateTimeKind.Utc);
        public static readonly DateTime LongAgo = new DateTime(1990, 1, 1, 0, 0, 1, DateTimeKind.Utc);
        public static readonly DateTime Never = new DateTime(1981, 1, 1, 0, 0, 1, DateTimeKind.Utc);
        public static readonly DateTime IrrelevantDateTime = new DateTime(1980, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);

        public static DateTime FirstOfThisMonthUTC()
        {
            return CoreTime.UtcNow.ToFirstOfMonthUTC();
        }

        /// <summary>
        /// Takes year and month as stored, with no conversion from local time.
        /// </summary>
        public static DateTime ToFirstOfMonthUTC(this DateTime utcNow)
        {
            return FirstOfMonthUTC(utcNow.Year, utcNow.Month);
        }

        public static DateTime FirstOfMonthUTC(int year, int month)
        {
            return new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// olderThanSecs shifts the cut-off. A positive value also accepts times up to that many
        /// seconds in the future; a negative value requires the time to be at least that far in the
        /// past.
        /// </summary>
        public static bool HasHappened(this DateTime utcTime, int olderThanSecs = 0)
        {
            if (utcTime <= SystemStart)
                return false;
            return utcTime <= CoreTime.UtcNow.AddSeconds(olderThanSecs);
        }

        /// <summary>
        /// Compares calendar components without converting kinds, so a Local and a Utc value for
        /// the same instant can differ. Setting checkKind also requires the two Kinds to be equal.
        /// </summary>
        public static bool EqualsToTheDay(this DateTime date1, DateTime date2, bool checkKind = false)
        {
            return (!checkKind || date1.Kind == date2.Kind)
                   && date1.Year == date2.Year
                   && date1.Month == date2.Month
                   && date1.Day == date2.Day;
        }

        public static bool EqualsToTheMinute(this DateTime date1, DateTime date2, bool checkKind = false)
        {
            return date1.EqualsToTheDay(date2, checkKind)
                   && date1.Hour == date2.Hour
                   && date1.Minute == date2.Minute;
        }

        public static bool EqualsToTheSecond(this DateTime date1, DateTime date2, bool checkKind = false)
        {
            return date1.EqualsToTheMinute(date2, checkKind)
                   && date1.Second == date2.Second;
        }

        public static bool EqualsToTheMillisecond(this DateTime date1, DateTime date2, bool checkKind = false)
        {
            return date1.EqualsToTheSecond(date2, checkKind)
                   && date1.Millisecond == date2.Millisecond;
        }


        /// <summary>
        /// These compare Date only, dropping the time of day. With checkKind set, differing kinds
        /// make every one of these comparisons false.
        /// </summary>
        public static bool GreaterThanToTheDay(this DateTime date1, DateTime date2, bool checkKind = false)
        {
            return (!checkKind || date1.Kind == date2.Kind) && date1.Date > date2.Date;
        }

        public static bool GreaterThanOrEqualToTheDay(this DateTime date1, DateTime date2, bool checkKind = false)
        {
            return (!checkKind || date1.Kind == date2.Kind) && date1.Date >= date2.Date;
        }

        public static bool LessThanToTheDay(this DateTime date1, DateTime date2, bool checkKind = false)
        {
            return (!checkKind || date1.Kind == date2.Kind) && date1.Date < date2.Date;
        }

        public static bool LessThanOrEqualToTheDay(this DateTime date1, DateTime date2, bool checkKind = false)
        {
            return (!checkKind || date1.Kind == date2.Kind) && date1.Date <= date2.Date;
        }

        public static long SafeTicks(this DateTime dt)
        {
            // Drops the sub-millisecond part: 12,345,678 ticks minus 5,678 gives 12,340,000.
            return dt.AddTicks(-dt.Ticks % TimeSpan.TicksPerMillisecond).Ticks;
        }

        public static DateTime NormaliseLastUpdated(this DateTime lastUpdated)
        {
            // Sets the Kind to Utc without shifting the value. Future times are clamped to now
            // before the 14-hour shift is applied. Anything at or before LongAgo becomes LongAgo,
            // unshifted.
            lastUpdated = DateTime.SpecifyKind(lastUpdated, DateTimeKind.Utc);
            if (lastUpdated > CoreTime.UtcNow)
                lastUpdated = CoreTime.UtcNow;
            if (lastUpdated > LongAgo)
                lastUpdated = lastUpdated.AddHours(-14);
            else
                lastUpdated = LongAgo;

            return lastUpdated;
        }

        public static DateTime NormaliseSSDateToUTC(this DateTime requestVal)
        {
            // The bounds are checked before any kind handling and compare raw values. Unspecified
            // is taken to be UTC already, while Local is converted.
            if (requestVal <= LongAgo)
                return LongAgo;
            if (requestVal >= EndOfTime)
                return EndOfTime;

            if (requestVal.Kind == DateTimeKind.Unspecified)
                return DateTime.SpecifyKind(requestVal, DateTimeKind.Utc);
            return requestVal.ToUniversalTime();
        }

        public static string AsETag(this DateTime dt)
        {
            // Gives whole seconds since DateTime.MinValue, truncated, so ticks worth 1.9 seconds
            // give "1". Kind is ignored.
            return ((long)new TimeSpan(dt.Ticks).TotalSeconds).ToString();
        }

        /// <summary>
        /// The offset is in minutes ahead of UTC and is subtracted, so 10:00 with offset 600 gives
        /// 00:00 marked Utc. A year-1 value, such as default(DateTime), is returned unchanged so
        /// the shift cannot run below DateTime.MinValue.
        /// </summary>
        public static DateTime FromTimeZoneTime(this DateTime dateTimeToOffset, double timeZoneOffSet)
        {
            dateTimeToOffset = DateTime.SpecifyKind(dateTimeToOffset, DateTimeKind.Utc);
            if (dateTimeToOffset.Year == 1)
                return dateTimeToOffset;
            return dateTimeToOffset.AddMinutes(-1.0 * timeZoneOffSet);
        }

        /// <summary>
        /// Reverses FromTimeZoneTime: marks the value Local and adds the offset. Year-1 values
        /// again pass through unchanged.
        /// </summary>
        public static DateTime ToTimeZoneTime(this DateTime dateTimeToOffset, double timeZoneOffSet)
        {
            dateTimeToOffset = DateTime.SpecifyKind(dateTimeToOffset, DateTimeKind.Local);
            if (dateTimeToOffset.Year == 1)
                return dateTimeToOffset;
            return dateTimeToOffset.AddMinutes(timeZoneOffSet);
        }

        /// <summary>
        /// Uses the offset in effect at the current instant, so daylight saving at that moment is
        /// reflected. A zone at UTC+5:30 gives 330.
        /// </summary>
        public static int GetTimeZoneOffsetMinutes(this TimeZoneInfo tz)
        {
            DateTime utcNow = CoreTime.UtcNow;
            var offSetFromUtc = new DateTimeOffset(utcNow, TimeSpan.Zero);
            return (int)offSetFromUtc.ToOffset(tz.GetUtcOffset(offSetFromUtc)).Offset.TotalMinutes;
        }

        public static DateTime FromISO8601String(this string utcTime)
        {
            // Input must match the pattern exactly, with literal T and Z and no fractional
            // seconds; anything else throws FormatException.
            return DateTime.ParseExact(utcTime, "yyyy-MM-ddTHH:mm:ssZ", null, DateTimeStyles.AdjustToUniversal);
        }

        public static string ToISO8601DateTime(this DateTime utcTime)
        {
            // Z is written as text whatever the Kind, and the value is not converted to UTC first.
            return utcTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        public static string ToISO8601Time(this DateTime utcTime)
        {
            return utcTime.ToString("HH:mm:ss");
        }

        public static string ToISO8601Date(this DateTime utcTime)
        {
            return utcTime.ToString("yyyy-MM-dd");
        }

        public static double? GetDurationInSec(DateTime date1, DateTime date2)
        {
            // The result is positive when date2 is later, and the nullable result is never null
            // here.
            return date2.Subtract(date1).TotalSeconds;
        }

        public static DateTime StartOfDay(this DateTime theDate)
        {
            return theDate.Date;
        }

        public static DateTime EndOfDay(this DateTime theDate)
        {
            // Returns one minute before the next midnight, so times in the final minute of the day
            // fall after it.
            return theDate.Date.AddDays(1).AddMinutes(-1);
        }

        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek dayToBeConsideredStartOfWeek = DayOfWeek.Sunday)
        {
            // Subtracts the DayOfWeek values and wraps the difference into 0–6. Sunday with a
            // Monday start gives -1, which becomes 6 days back.
            int diff = dt.DayOfWeek - dayToBeConsideredStartOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            return dt.AddDays(-1 * diff).Date;
        }

        public static DateTime CombineDateAndTime(DateTime datePart, DateTime timePart)
        {
            // The result keeps datePart's Kind.
            return datePart.Date.Add(timePart.TimeOfDay);
        }

        public static DateTime TrimToSeconds(this DateTime dt)
        {
            // Each trim keeps the original Kind.
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0, dt.Kind);
        }

        public static DateTime TrimToMinutes(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, 0, dt.Kind);
        }

        public static DateTime TrimToHours(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, dt.Kind);
        }
    }
}

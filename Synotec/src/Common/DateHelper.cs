using System;
using System.Globalization;

namespace Synotec.Common
{
    /// <summary>
    /// ISO 8601 dates as the form engine reads and writes them.
    /// </summary>
    public static class DateHelper
    {
        static readonly string[] IsoDateFormats = { "yyyy-MM-dd", "yyyyMMdd" };

        /// <summary>
        /// "yyyy-MM-ddTHH:mm:ss.fff" followed by "Z" for UTC times or the local offset otherwise.
        /// </summary>
        public static string To8601DateTime(DateTime dt) =>
            dt.ToString(dt.Kind == DateTimeKind.Utc ? "yyyy-MM-ddTHH:mm:ss.fff'Z'" : "yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);

        /// <summary>
        /// A date in the given format, or ISO 8601 (with or without a time) when format is null;
        /// null when the text is no such date.
        /// </summary>
        public static DateTime? ParseDate(string value, string format)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            value = value.Trim();
            if (format != null)
                return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact) ? exact : null;
            if (DateTime.TryParseExact(value, IsoDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return date;
            return ParseDateTime(value)?.Date;
        }

        /// <summary>
        /// An ISO 8601 (or invariant) date and time, in local time when it carries an offset.
        /// </summary>
        public static DateTime? ParseDateTime(string value) =>
            DateTime.TryParse(value?.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt) ? dt : null;
    }
}

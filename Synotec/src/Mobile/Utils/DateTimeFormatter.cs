using System;
using Synotec.Common;

namespace Synotec.Mobile.Utils
{
    /// <summary>
    /// Formats dates for display in the device's culture; UTC values are shown as local time.
    /// </summary>
    public class DateTimeFormatter : IDateTimeFormatter
    {
        public string ToShortDate(DateTime dateTime, bool isUtc = true) => Local(dateTime, isUtc).ToString("d");

        public string ToShortTime(DateTime dateTime, bool isUtc = true) => Local(dateTime, isUtc).ToString("t");

        public string ToShortDateTime(DateTime dateTime, bool isUtc = true) => Local(dateTime, isUtc).ToString("g");

        static DateTime Local(DateTime dateTime, bool isUtc) =>
            isUtc ? DateTime.SpecifyKind(dateTime, DateTimeKind.Utc).ToLocalTime() : dateTime;
    }
}

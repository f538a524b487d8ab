/*
 * Short date, time and date-time text formatting; every isUtc flag defaults to true.
 */
using System;

namespace Synotec.Common
{
    public interface IDateTimeFormatter
    {
        string ToShortDate(DateTime dateTime, bool isUtc = true);
        string ToShortTime(DateTime dateTime, bool isUtc = true);
        string ToShortDateTime(DateTime dateTime, bool isUtc = true);
    }
}

/*
 * Holds a time answer as a DateTime and shows it with the shared DisplayFormat. Uncast writes it
 * in invariant culture, with milliseconds and the offset. Cast reads the text back through
 * DateTimeData.ParseXml.
 */
using System;
using System.Globalization;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A time-of-day answer. Value is a DateTime; stored as HH:mm:ss.fff with the offset.
    /// </summary>
    public class TimeData : IAnswerData
    {
        internal const string XmlFormat = "HH:mm:ss.fffzzz";

        /// <summary>Process-wide .NET format of GetDisplayText.</summary>
        public static string DisplayFormat { get; set; } = "HH:mm";

        public TimeData() { }
        public TimeData(DateTime value) { Value = value; }

        public object Value { get; set; }

        public string GetDisplayText() => ((DateTime)Value).ToString(DisplayFormat);

        public object UnPack() => Value;

        public IAnswerData Clone() => new TimeData((DateTime)Value);

        public UncastData Uncast() => new UncastData(((DateTime)Value).ToString(XmlFormat, CultureInfo.InvariantCulture));

        public IAnswerData Cast(UncastData data)
        {
            var s = (data.Value as string ?? string.Empty).Trim();
            // Null raw text becomes an empty string. Text without a T is treated as a bare time,
            // so today's date in DateData.XmlFormat and a T are put in front of it before parsing.
            return new TimeData(DateTimeData.ParseXml(s.Contains("T") ? s : DateTime.Today.ToString(DateData.XmlFormat, CultureInfo.InvariantCulture) + "T" + s));
        }
    }
}

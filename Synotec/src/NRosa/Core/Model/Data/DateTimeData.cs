using System;
using System.Globalization;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A date and time answer. Value is a DateTime; stored as ISO 8601 with the offset.
    /// </summary>
    public class DateTimeData : IAnswerData
    {
        internal const string XmlFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzz";

        /// <summary>Process-wide .NET format of GetDisplayText.</summary>
        public static string DisplayFormat { get; set; } = "dd-MM-yyyy HH:mm";

        public DateTimeData() { }
        public DateTimeData(DateTime value) { Value = value; }

        public object Value { get; set; }

        public string GetDisplayText() => ((DateTime)Value).ToString(DisplayFormat);

        public object UnPack() => Value;

        public IAnswerData Clone() => new DateTimeData((DateTime)Value);

        public UncastData Uncast() => new UncastData(((DateTime)Value).ToString(XmlFormat, CultureInfo.InvariantCulture));

        public IAnswerData Cast(UncastData data) => new DateTimeData(ParseXml(data.Value as string));

        /// <summary>Reads an XML Schema date, time or dateTime; an offset is turned into local time.</summary>
        internal static DateTime ParseXml(string s)
        {
            return DateTime.Parse((s ?? string.Empty).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        }
    }
}

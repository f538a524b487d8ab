using System;
using System.Globalization;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A date answer. Value is a DateTime (date part); stored as yyyy-MM-dd.
    /// </summary>
    public class DateData : IAnswerData
    {
        internal const string XmlFormat = "yyyy-MM-dd";

        /// <summary>Process-wide .NET format of GetDisplayText.</summary>
        public static string DisplayFormat { get; set; } = "dd-MM-yyyy";

        public DateData() { }
        public DateData(DateTime value) { Value = value.Date; }

        public object Value { get; set; }

        public string GetDisplayText() => ((DateTime)Value).ToString(DisplayFormat);

        public object UnPack() => Value;

        public IAnswerData Clone() => new DateData((DateTime)Value);

        public UncastData Uncast() => new UncastData(((DateTime)Value).ToString(XmlFormat, CultureInfo.InvariantCulture));

        public IAnswerData Cast(UncastData data) => new DateData(DateTimeData.ParseXml(data.Value as string));
    }
}

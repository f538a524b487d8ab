using System;
using System.Collections.Generic;
using System.Linq;
using Synotec.Common.Utils;

namespace Synotec.Common
{
    /// <summary>
    /// One answer of a saved entry; groups and repeat instances hold their children in Answers.
    /// </summary>
    public abstract class FormAnswerBase<T> where T : FormAnswerBase<T>
    {
        public string Name { get; set; }
        public FormElementType Type { get; set; }
        public string Value { get; set; }
        public List<T> Answers { get; set; }

        public bool IsFileAnswer() => Type.In(FormElementType.Image, FormElementType.Audio, FormElementType.Video, FormElementType.File);

        /// <summary>
        /// The answer as shown to people: dates and times through the formatter, several choices
        /// as a list, media as their file name.
        /// </summary>
        public string GetAnswerText(IDateTimeFormatter formatter)
        {
            if (!Value.HasValue())
                return Value;
            switch (Type)
            {
                case FormElementType.Date:
                    var date = DateHelper.ParseDate(Value, null);
                    return date.HasValue ? formatter.ToShortDate(date.Value, false) : Value;
                case FormElementType.Time:
                    var time = DateHelper.ParseDateTime(Value);
                    return time.HasValue ? formatter.ToShortTime(time.Value, false) : Value;
                case FormElementType.DateTime:
                    var dateTime = DateHelper.ParseDateTime(Value);
                    return dateTime.HasValue ? formatter.ToShortDateTime(dateTime.Value, false) : Value;
                case FormElementType.SelectMulti:
                    return string.Join(", ", Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                default:
                    return IsFileAnswer() ? Value.GetMediaFileName() : Value;
            }
        }
    }
}

/*
 * Wraps a text answer. Each member reads Value as a string, so a Value that is not a string yields
 * null display text, clone value and uncast text.
 */
using System;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A text answer. Value is a string.
    /// </summary>
    public class StringData : IAnswerData
    {
        public StringData() { }
        public StringData(string value) { Value = value; }

        public object Value { get; set; }

        public string GetDisplayText() => Value as string;

        public object UnPack() => Value;

        public IAnswerData Clone() => new StringData(Value as string);

        public UncastData Uncast() => new UncastData(Value as string);

        /// <summary>
        /// Unlike SelectOneData, the raw text is kept untrimmed.
        /// </summary>
        public IAnswerData Cast(UncastData data) => new StringData(data.Value as string);
    }
}

/*
 * Holds one chosen value wrapped in a Selection. Display text, Clone and Uncast read it through
 * Selection, and Cast builds a new one from trimmed text.
 */
using System;
using NRosa.Core.Model.Data.Helper;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A single-choice answer. Value is a Selection.
    /// </summary>
    public class SelectOneData : IAnswerData
    {
        public SelectOneData() { }
        public SelectOneData(Selection selection) { Value = selection; }

        public object Value { get; set; }

        public string GetDisplayText() => (Value as Selection)?.GetValue();

        public object UnPack() => Value;

        public IAnswerData Clone() => new SelectOneData((Value as Selection)?.Clone());

        public UncastData Uncast() => new UncastData((Value as Selection)?.GetValue());

        /// <summary>
        /// Whitespace around the text is trimmed. A non-string raw value gives a Selection built
        /// from null.
        /// </summary>
        public IAnswerData Cast(UncastData data) => new SelectOneData(new Selection((data.Value as string)?.Trim()));
    }
}

/*
 * Stores a multiple-choice answer as a list of Selection objects. Uncast joins their values with
 * the serializer's delimiter, and Cast splits that text back into Selections that hold only their
 * values until a choice is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NRosa.Core.Model.Data.Helper;
using NRosa.Xform.Util;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A multiple-choice answer. Value is a List of Selection; stored as space-separated values.
    /// </summary>
    public class SelectMultiData : IAnswerData
    {
        public SelectMultiData() { }
        public SelectMultiData(List<Selection> selections) { Value = selections; }

        public object Value { get; set; }

        /// <summary>
        /// If Value is not a list of Selections, the answer reads as empty instead of throwing.
        /// </summary>
        private List<Selection> Selections => Value as List<Selection> ?? new List<Selection>();

        public string GetDisplayText() => string.Join(", ", Selections.Select(s => s.GetValue()));

        public object UnPack() => Value;

        public IAnswerData Clone() => new SelectMultiData(Selections.Select(s => s.Clone()).ToList());

        public UncastData Uncast() => new UncastData(string.Join(XFormAnswerDataSerializer.Delimiter.ToString(), Selections.Select(s => s.GetValue())));

        public IAnswerData Cast(UncastData data)
        {
            // Empty entries are dropped, so repeated or trailing delimiters do not create blank
            // selections.
            var values = (data.Value as string ?? string.Empty).Split(new[] { XFormAnswerDataSerializer.Delimiter }, StringSplitOptions.RemoveEmptyEntries);
            return new SelectMultiData(values.Select(v => new Selection(v)).ToList());
        }
    }
}

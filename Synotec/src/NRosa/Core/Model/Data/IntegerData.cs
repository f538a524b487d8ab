/*
 * Stores whole-number answers as long values, written and read in the invariant culture.
 */
using System;
using System.Globalization;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A whole-number answer (int and long binds). Value is a long.
    /// </summary>
    public class IntegerData : IAnswerData
    {
        public IntegerData() { }
        public IntegerData(long value) { Value = value; }

        public object Value { get; set; }

        public string GetDisplayText() => Convert.ToInt64(Value).ToString(CultureInfo.CurrentCulture);

        public object UnPack() => Value;

        public IAnswerData Clone() => new IntegerData(Convert.ToInt64(Value));

        public UncastData Uncast() => new UncastData(Convert.ToInt64(Value).ToString(CultureInfo.InvariantCulture));

        public IAnswerData Cast(UncastData data)
        {
            var s = (data.Value as string ?? string.Empty).Trim();
            // Integer text is parsed directly; "12" gives 12.
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                return new IntegerData(l);
            // Decimal text falls back to a double that is truncated toward zero, so "12.9" gives
            // 12 and "-3.7" gives -3; empty text throws.
            return new IntegerData((long)Math.Truncate(double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)));
        }
    }
}

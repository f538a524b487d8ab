/*
 * Stores a decimal answer as a double. User input is read in the current culture, while the stored
 * form uses the invariant culture.
 */
using System;
using System.Globalization;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A decimal answer. Value is a double.
    /// </summary>
    public class DecimalData : IAnswerData
    {
        public DecimalData() { }
        public DecimalData(double value) { Value = value; }

        /// <summary>Parses with the current culture's separators; throws on bad input (caller catches).</summary>
        public static DecimalData ParseCultureSpecificText(string text)
        {
            // Thousands separators are accepted here; in en-US, "1,234.5" gives 1234.5.
            return new DecimalData(double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture));
        }

        public object Value { get; set; }

        public string GetDisplayText() => Convert.ToDouble(Value).ToString(CultureInfo.CurrentCulture);

        public object UnPack() => Value;

        public IAnswerData Clone() => new DecimalData(Convert.ToDouble(Value));

        /// <summary>
        /// The round-trip "R" format keeps every digit of the double, so Cast reads back exactly
        /// the same value.
        /// </summary>
        public UncastData Uncast() => new UncastData(Convert.ToDouble(Value).ToString("R", CultureInfo.InvariantCulture));

        public IAnswerData Cast(UncastData data)
        {
            // Uses the invariant culture and does not allow thousands separators; an empty or null
            // value throws.
            return new DecimalData(double.Parse((data.Value as string ?? string.Empty).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}

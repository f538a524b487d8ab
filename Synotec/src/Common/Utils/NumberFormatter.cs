/*
 * Formats numbers within bounds on integer and fraction digit counts by turning those bounds into
 * a .NET custom format string, formatting with SharedUtils.FormatCulture and then swapping the
 * period for the display culture's decimal separator. The format string is built once and cached
 * in _format, so changing a digit property after the first Format call has no effect until
 * RebuildFormat is called. The static Format builds a throwaway instance and defaults the display
 * culture to SharedUtils.FormatCulture.
 */
using System;
using System.Globalization;
using System.Text;

namespace Synotec.Common.Utils
{
    public class NumberFormatter
    {
        private string _format;

        public int MaxFractionDigits { get; set; }

        public int MinFractionDigits { get; set; }

        public int MaxIntegerDigits { get; set; }

        public int MinIntegerDigits { get; set; }

        public NumberFormatter()
        {
            MaxIntegerDigits = 15;
            MinIntegerDigits = 1;
            MinFractionDigits = 0;
            MaxFractionDigits = 15;
        }

        /// <summary>
        /// A static helper for quick formatting without the need to internally manage an instance of the formatter
        /// </summary>
        public static string Format(object value, int minInteger, int maxInteger, int minDecimal, int maxDecimal, CultureInfo displayCulture = null)
        {
            var formatter = new NumberFormatter()
            {
                MinIntegerDigits = minInteger,
                MaxIntegerDigits = maxInteger,
                MinFractionDigits = minDecimal,
                MaxFractionDigits = maxDecimal
            };
            return formatter.Format(value, displayCulture ?? SharedUtils.FormatCulture);
        }

        public string Format(object value, CultureInfo displayCulture)
        {
            if (String.IsNullOrEmpty(_format))
            {
                RebuildFormat();
            }

            var formatted = String.Format(SharedUtils.FormatCulture, _format, value);

            // Every period in the formatted text is replaced, and the step is skipped when the
            // display culture already uses a period.
            if (!String.IsNullOrEmpty(formatted) && displayCulture.NumberFormat.NumberDecimalSeparator != ".")
            {
                formatted = formatted.Replace(".", displayCulture.NumberFormat.NumberDecimalSeparator);
            }

            return formatted;
        }

        public void RebuildFormat()
        {
            // Example: integer digits 2 to 4 and fraction digits 1 to 3 give {0:##00.0##}; the
            // defaults give fourteen #, one 0, a period and fifteen #.
            var sb = new StringBuilder("{0:");
            if (MaxIntegerDigits > MinIntegerDigits)
            {
                sb.Append(new String('#', MaxIntegerDigits - MinIntegerDigits));
            }
            sb.Append(new String('0', MinIntegerDigits));
            // When both fraction bounds are zero no period is written, so the value is shown with
            // no fraction digits.
            if (MinFractionDigits > 0 || MaxFractionDigits > 0)
            {
                sb.Append(".");
                sb.Append(new String('0', MinFractionDigits));
                if (MaxFractionDigits > MinFractionDigits)
                {
                    sb.Append(new String('#', MaxFractionDigits - MinFractionDigits));
                }
            }
            sb.Append("}");
            _format = sb.ToString();
        }
    }
}

using System.Text.RegularExpressions;

namespace Synotec.Common.Utils
{
    public static class NumericValidationHelper
    {
        /// <summary>
        /// Template for string.Format, where doubled braces stay literal. For example, fractions =
        /// 2 gives [\d]{0,2}. Unlike the unlimited pattern, it accepts no exponent.
        /// </summary>
        const string PartialDecimalRegexLimited = @"^(\-)?([\d]*)(\,?|\.?)([\d]{{0,{0}}})$";
        /// <summary>
        /// Incomplete input such as "", "-", "-." or "1," matches so that typing can go on. Both
        /// comma and dot act as the separator.
        /// </summary>
        static Regex PartialDecimalRegex = new Regex(@"^(\-)?([\d]*)(\,?|\.?)([\d]*)(E(\-)?[\d]+)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static Regex PartialIntegerRegex = new Regex(@"^(\-)?([\d]*)$", RegexOptions.Compiled);

        public static bool IsValidPartialDecimal(string value, int fractions = -1)
        {
            if (fractions < 0) {
                return PartialDecimalRegex.IsMatch(value);
            } else {
                return Regex.IsMatch(value, string.Format(PartialDecimalRegexLimited, fractions));
            }
        }

        public static bool IsValidPartialInteger(string value)
        {
            return PartialIntegerRegex.IsMatch(value);
        }

        /// <summary>
        /// A source of "" is a deletion and is always allowed. The range from..to of destination is
        /// replaced by source. For example, "12.5" with 4..4, "7" and fractions 1 gives "12.57",
        /// which is rejected. Out-of-range indexes throw.
        /// </summary>
        public static bool AllowPartialDecimalUpdate(string destination, int from, int to, string source, int fractions)
        {
            if (source.Length == 0)
            {
                return true;
            } 
            else if (destination.Length == 0)
            {
                return IsValidPartialDecimal(source, fractions);
            } 
            // Rebuild the resulting text from the old text, the new text and what might
            // have been selected, then check it for validity.
            else  
            {
                return IsValidPartialDecimal(destination.Substring(0, from) + source + destination.Substring(to, destination.Length - to), fractions);
            }
        }

        public static bool AllowPartialIntegerUpdate(string destination, int from, int to, string source)
        {
            if (source.Length == 0)
            {
                return true;
            } 
            else if (destination.Length == 0)
            {
                return IsValidPartialInteger(source);
            } 
            // Rebuild the resulting text from the old text, the new text and what might
            // have been selected, then check it for validity.
            else
            {
                return IsValidPartialInteger(destination.Substring(0, from) + source + destination.Substring(to, destination.Length - to));
            }
        }
    }
}

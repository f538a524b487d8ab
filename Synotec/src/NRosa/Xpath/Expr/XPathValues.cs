/*
 * Converts XPath results and instance-node values between the XPath 1.0 types (string, number and
 * boolean) plus DateTime for dates. The converters ToBoolean, ToNumber, ToStr and ToDate all first
 * call Unpack. Unpack turns a node-set into its first node's typed value and widens other numeric
 * types to double, so their type switches mostly see bool, double, DateTime or string. NodeValue
 * reads a node's typed answer and, for a non-leaf node without a value, concatenates its children
 * through ToStr. Numbers and dates are linked by days counted from Epoch.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;

namespace NRosa.Xpath.Expr
{
    /// <summary>
    /// XPath 1.0 conversions (with JavaRosa's typed node values and dates: a date as a number is
    /// days since 1970-01-01).
    /// </summary>
    internal static class XPathValues
    {
        /// <summary>
        /// Reference day for date and number conversion: 1970-01-02 at midnight becomes 1.0, and 36
        /// hours after it becomes 1.5.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary>Typed value of a node: double for numbers, DateTime for dates, text otherwise ("" when empty).</summary>
        public static object NodeValue(TreeElement node)
        {
            var value = node.GetValue();
            if (value == null)
            {
                // An empty leaf, or the node held as XPathContext.Document, yields "" without
                // visiting any children.
                if (node.IsLeaf || node == XPathContext.Document)
                    return string.Empty;
                var sb = new StringBuilder();
                // Builds the string value of a group from its non-template children, recursing
                // through NodeValue. Children answered "a" and 3 give "a3".
                for (int i = 0; i < node.GetNumChildren(); i++)
                    if (!node.GetChildAt(i).IsTemplate)
                        sb.Append(ToStr(NodeValue(node.GetChildAt(i))));
                return sb.ToString();
            }
            // Integer and decimal answers become double via the invariant culture, so arithmetic
            // and comparison only deal with one numeric type.
            if (value is IntegerData || value is DecimalData)
                return Convert.ToDouble(value.Value, CultureInfo.InvariantCulture);
            // Date, time and date-time answers are all unboxed as DateTime.
            if (value is DateData || value is TimeData || value is DateTimeData)
                return (DateTime)value.Value;
            // Any other answer type is reduced to its uncast text; a non-string uncast value gives
            // "".
            return value.Uncast().Value as string ?? string.Empty;
        }

        /// <summary>A node-set becomes the value of its only node ("" when empty, the first node's when several).</summary>
        public static object Unpack(object v)
        {
            switch (v)
            {
                // An empty node-set gives ""; otherwise only the first node counts, whatever the
                // set's size.
                case XPathNodeset ns: return ns.Count == 0 ? string.Empty : NodeValue(ns.Nodes[0]);
                case null: return string.Empty;
                // The widening cases let every later switch handle a single numeric case, double.
                case int i: return (double)i;
                case long l: return (double)l;
                case float f: return (double)f;
                case decimal d: return (double)d;
                // Answer data met directly becomes its uncast text, as in NodeValue's last step.
                case IAnswerData a: return a.Uncast().Value as string ?? string.Empty;
                default: return v;
            }
        }

        public static bool ToBoolean(object v)
        {
            // Node-sets of zero or several nodes are judged by size. A single node falls through
            // to its unpacked value, so a one-node set holding an empty answer is false.
            if (v is XPathNodeset ns && ns.Count != 1)
                return ns.Count > 0;
            v = Unpack(v);
            switch (v)
            {
                case bool b: return b;
                // Both 0 and NaN are false.
                case double d: return d != 0 && !double.IsNaN(d);
                case string s: return s.Length > 0;
                // DateTime and any other object count as true.
                default: return true;
            }
        }

        public static double ToNumber(object v)
        {
            v = Unpack(v);
            switch (v)
            {
                case bool b: return b ? 1 : 0;
                case double d: return d;
                // A date becomes whole or fractional days since Epoch: 1970-01-11 gives 10.
                case DateTime dt: return (dt - Epoch).TotalDays;
                case string s:
                    s = s.Trim();
                    // Only a sign, a digit or a point may start a number, and the styles allow no
                    // exponent or group separator. So "+5" gives 5, while "1e3", "1,000" and
                    // "Infinity" give NaN.
                    if (s.Length > 0 && (char.IsDigit(s[0]) || s[0] == '-' || s[0] == '.' || s[0] == '+')
                        && double.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double r))
                        return r;
                    return double.NaN;
                default: return double.NaN;
            }
        }

        public static string ToStr(object v)
        {
            v = Unpack(v);
            switch (v)
            {
                // Lower-case names, as XPath's string() gives for booleans.
                case bool b: return b ? "true" : "false";
                case double d: return FormatNumber(d);
                case DateTime dt: return FormatDate(dt);
                case string s: return s;
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        public static string FormatNumber(double d)
        {
            if (double.IsNaN(d))
                return "NaN";
            if (double.IsInfinity(d))
                return d > 0 ? "Infinity" : "-Infinity";
            // Integral values under 1e15 print without a fraction through a long cast: 3.0 gives
            // "3" and -0.0 gives "0". The bound keeps the cast far inside the long range.
            if (d == Math.Floor(d) && Math.Abs(d) < 1e15)
                return ((long)d).ToString(CultureInfo.InvariantCulture);
            // Round-trip format for the rest: 0.1 gives "0.1" and 1e20 gives "1E+20".
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>yyyy-MM-dd for a date at midnight, else the full ISO form with offset.</summary>
        public static string FormatDate(DateTime dt)
        {
            // The format's zzz writes the local system offset whatever the value's Kind.
            return dt.TimeOfDay == TimeSpan.Zero
                ? dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : dt.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
        }

        /// <summary>Date of a value: a DateTime, days since 1970 or an ISO text; null if none.</summary>
        public static DateTime? ToDate(object v)
        {
            v = Unpack(v);
            switch (v)
            {
                case DateTime dt: return dt;
                // Days become a date: 10.5 gives 1970-01-11 12:00. NaN and infinities give null,
                // as AddDays cannot take them.
                case double d: return double.IsNaN(d) || double.IsInfinity(d) ? null : Epoch.AddDays(d);
                case string s:
                    s = s.Trim();
                    if (s.Length == 0)
                        return null;
                    // Text is read with the invariant culture, so the date order does not follow
                    // the machine's locale.
                    if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime r))
                        return r;
                    return null;
                default: return null;
            }
        }

        public static object[] Values(object v)
        {
            // Only a set of several nodes is spread into per-node values. Anything else gives one
            // element, so an empty set yields [""].
            return v is XPathNodeset ns && ns.Count > 1 ? ns.Nodes.Select(NodeValue).ToArray() : new[] { Unpack(v) };
        }
    }
}

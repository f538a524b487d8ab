/*
 * Evaluates a parsed XPath function call by lower-casing its name and dispatching to the matching
 * implementation. It also turns results back into XPath strings and reports the references and
 * variables that its arguments use. Arguments are evaluated only when an implementation asks for
 * them, through Arg, Str, Num, NodesetArg or Spread, and nothing is cached, so each request
 * evaluates the argument again. CheckArgs enforces each function's arity before its arguments are
 * read. A name that is not matched is then tried as a zero-argument read of a built-in value, and
 * then of a global value. If both fail, the call throws XPathException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Instance;
using NRosa.Xform.Util;
using Synotec.Common;

namespace NRosa.Xpath.Expr
{
    /// <summary>
    /// A function call. Names are looked up case-insensitively: the XPath 1.0 core, the common
    /// XForms/JavaRosa functions, and the app's own (DS* aggregates, STEP-ISCURRENT, REGEX, DATE,
    /// IMGDATE/IMGGEO reading hot data). An unknown function without arguments reads a built-in
    /// or global value of that name (e.g. COUNTER()).
    /// </summary>
    public partial class XPathFuncExpr : XPathExpression
    {
        /// <summary>
        /// Kept exactly as written: the dispatch lower-cases it, but the built-in/global fallback
        /// and error messages use it as given.
        /// </summary>
        private readonly string _name;
        private readonly XPathExpression[] _args;

        internal XPathFuncExpr(string name, XPathExpression[] args)
        {
            _name = name;
            _args = args;
        }

        /// <summary>
        /// XPath string of a result: "true"/"false", integral numbers without ".0", dates in ISO
        /// form; a node-set gives its first node's value, or with joinNodeset all values joined by
        /// XFormAnswerDataSerializer.Delimiter.
        /// </summary>
        public static string ToString(object value, bool joinNodeset)
        {
            // Joining applies only when the node-set has more than one node; a one-node or empty
            // set falls through to the plain string conversion.
            if (joinNodeset && value is XPathNodeset ns && ns.Count > 1)
                return string.Join(XFormAnswerDataSerializer.Delimiter.ToString(), ns.Nodes.Select(n => XPathValues.ToStr(XPathValues.NodeValue(n))));
            return XPathValues.ToStr(value);
        }

        /// <summary>
        /// A call adds no reference of its own, only its arguments' references, so a call such as
        /// today() adds nothing.
        /// </summary>
        internal override void CollectReferences(TreeReference contextRef, List<TreeReference> refs)
        {
            foreach (var a in _args)
                a.CollectReferences(contextRef, refs);
        }

        internal override void CollectVariables(List<string> names)
        {
            foreach (var a in _args)
                a.CollectVariables(names);
        }

        public override string ToString() => _name + "(" + _args.Length + " args)";

        /// <summary>
        /// Evaluates the argument afresh on every call, so Str(c, 0) used twice evaluates argument
        /// 0 twice.
        /// </summary>
        private object Arg(XPathContext c, int i) => _args[i].Eval(c);

        private string Str(XPathContext c, int i) => XPathValues.ToStr(Arg(c, i));

        private double Num(XPathContext c, int i) => XPathValues.ToNumber(Arg(c, i));

        /// <summary>
        /// The int.MinValue default means "exactly min"; passing Any removes the upper bound. For
        /// example, CheckArgs(0, 1) allows 0 or 1 arguments, and CheckArgs(1, Any) allows 1 or
        /// more.
        /// </summary>
        private void CheckArgs(int min, int max = int.MinValue)
        {
            if (max == int.MinValue)
                max = min;
            if (_args.Length < min || (max != Any && _args.Length > max))
                throw new XPathException("Wrong number of arguments (" + _args.Length + ") for " + _name + "()");
        }

        /// <summary>
        /// Any is -2 rather than int.MinValue, so CheckArgs does not replace it with min.
        /// </summary>
        private const int Any = -2;

        /// <summary>
        /// No conversion is done: a string or number argument is an error here, even if it could
        /// name nodes.
        /// </summary>
        private XPathNodeset NodesetArg(XPathContext c, int i)
        {
            if (Arg(c, i) is XPathNodeset ns)
                return ns;
            throw new XPathException(_name + "() needs a node-set");
        }

        /// <summary>All values of the arguments, node-sets expanded.</summary>
        private IEnumerable<object> Spread(XPathContext c)
        {
            // A node-set contributes each node's value in node-set order, and an empty set
            // contributes nothing; any other value is unpacked and yielded once.
            foreach (var a in _args)
            {
                var v = a.Eval(c);
                if (v is XPathNodeset ns)
                    foreach (var n in ns.Nodes)
                        yield return XPathValues.NodeValue(n);
                else
                    yield return XPathValues.Unpack(v);
            }
        }

        /// <summary>
        /// With no context node, the zero-argument forms of string(), string-length(),
        /// normalize-space() and number() work on "".
        /// </summary>
        private object ContextValue(XPathContext c) => c.Node == null ? string.Empty : XPathValues.NodeValue(c.Node);

        internal override object Eval(XPathContext c)
        {
            // Lower-invariant dispatch makes COUNT() and count() the same function.
            switch (_name.ToLowerInvariant())
            {
                // XPath 1.0 core
                case "last": CheckArgs(0); return (double)c.Size;
                // XPath numbers are doubles, so integer results are boxed as double.
                case "position": CheckArgs(0); return (double)c.Position;
                case "count": CheckArgs(1); return (double)NodesetArg(c, 0).Count;
                case "name":
                case "local-name":
                    CheckArgs(0, 1);
                    // With an argument, the first node of the node-set is used; an empty set gives
                    // null and so "".
                    var named = _args.Length == 0 ? c.Node : NodesetArg(c, 0).Nodes.FirstOrDefault();
                    // local-name drops everything up to the first ':': "h:x" gives "x". For a name
                    // without a colon, IndexOf is -1, so Substring(0) keeps the whole name.
                    return named == null || named == XPathContext.Document ? string.Empty : _name.ToLowerInvariant() == "name" ? named.Name : named.Name.Substring(named.Name.IndexOf(':') + 1);
                case "string": CheckArgs(0, 1); return _args.Length == 0 ? XPathValues.ToStr(ContextValue(c)) : Str(c, 0);
                // No arity check, so concat() with no arguments returns "".
                case "concat": return string.Concat(_args.Select((a, i) => Str(c, i)));
                case "starts-with": CheckArgs(2); return Str(c, 0).StartsWith(Str(c, 1), StringComparison.Ordinal);
                case "ends-with": CheckArgs(2); return Str(c, 0).EndsWith(Str(c, 1), StringComparison.Ordinal);
                // string.Contains(string) compares ordinally, matching starts-with and ends-with.
                case "contains": CheckArgs(2); return Str(c, 0).Contains(Str(c, 1));
                case "substring-before":
                    CheckArgs(2);
                    // Example: substring-before("a-b-c", "-") gives "a". An empty second argument
                    // is found at 0, so the result is "".
                    var sb1 = Str(c, 0); var idx1 = sb1.IndexOf(Str(c, 1), StringComparison.Ordinal);
                    return idx1 < 0 ? string.Empty : sb1.Substring(0, idx1);
                case "substring-after":
                    CheckArgs(2);
                    var sa1 = Str(c, 0); var sa2 = Str(c, 1); var idx2 = sa1.IndexOf(sa2, StringComparison.Ordinal);
                    // Example: substring-after("a-b-c", "-") gives "b-c". An empty second argument
                    // gives the whole first string.
                    return idx2 < 0 ? string.Empty : sa1.Substring(idx2 + sa2.Length);
                // Positions are 1-based XPath positions; without a length, everything from the
                // start position to the end is taken.
                case "substring": CheckArgs(2, 3); return Substring(Str(c, 0), Num(c, 1), _args.Length > 2 ? Num(c, 2) : double.PositiveInfinity);
                case "string-length": CheckArgs(0, 1); return (double)(_args.Length == 0 ? XPathValues.ToStr(ContextValue(c)) : Str(c, 0)).Length;
                case "normalize-space":
                    CheckArgs(0, 1);
                    // Runs of any whitespace, including newlines and tabs, collapse to one space
                    // before trimming.
                    return Regex.Replace(_args.Length == 0 ? XPathValues.ToStr(ContextValue(c)) : Str(c, 0), @"\s+", " ").Trim();
                case "translate": CheckArgs(3); return Translate(Str(c, 0), Str(c, 1), Str(c, 2));
                case "boolean": CheckArgs(1); return XPathValues.ToBoolean(Arg(c, 0));
                case "not": CheckArgs(1); return !XPathValues.ToBoolean(Arg(c, 0));
                case "true": CheckArgs(0); return true;
                case "false": CheckArgs(0); return false;
                case "number": CheckArgs(0, 1); return _args.Length == 0 ? XPathValues.ToNumber(ContextValue(c)) : Num(c, 0);
                // The node values are added as doubles, so a node whose value converts to NaN
                // makes the sum NaN.
                case "sum": CheckArgs(1); return NodesetArg(c, 0).Nodes.Sum(n => XPathValues.ToNumber(XPathValues.NodeValue(n)));
                case "floor": CheckArgs(1); return Math.Floor(Num(c, 0));
                case "ceiling": CheckArgs(1); return Math.Ceiling(Num(c, 0));
                case "round":
                    CheckArgs(1, 2);
                    // The one-argument form is floor(x + 0.5): 2.5 gives 3 and -2.5 gives -2. The
                    // two-argument form rounds halves away from zero, so round(-2.5, 0) gives -3.
                    // Math.Round throws for digit counts outside 0–15.
                    if (_args.Length == 1)
                        return Math.Floor(Num(c, 0) + 0.5);
                    return Math.Round(Num(c, 0), (int)Num(c, 1), MidpointRounding.AwayFromZero);
                // XForms / JavaRosa
                case "if": CheckArgs(3); return XPathValues.ToBoolean(Arg(c, 0)) ? Arg(c, 1) : Arg(c, 2);
                // Returns the first argument whose string value is non-empty, unpacked so that a
                // node-set yields a value. With no arguments or all arguments empty, it returns
                // "".
                case "coalesce":
                    foreach (var a in _args)
                    {
                        var v = a.Eval(c);
                        if (XPathValues.ToStr(v).Length > 0)
                            return XPathValues.Unpack(v);
                    }
                    return string.Empty;
                // Empty items are dropped from the list. The searched-for value is trimmed, but
                // list items are compared as split.
                case "selected": CheckArgs(2); return SplitList(Str(c, 0)).Contains(Str(c, 1).Trim());
                case "count-selected": CheckArgs(1); return (double)SplitList(Str(c, 0)).Length;
                case "selected-at":
                    CheckArgs(2);
                    // The index is zero-based and truncated, so 1.9 selects item 1; an index out
                    // of range gives "".
                    var items = SplitList(Str(c, 0)); var at = (int)Num(c, 1);
                    return at >= 0 && at < items.Length ? items[at] : string.Empty;
                // The first argument is the separator; every later argument is expanded to its
                // values, so join(", ") alone returns "".
                case "join": CheckArgs(1, Any); return string.Join(Str(c, 0), _args.Skip(1).SelectMany(a => XPathValues.Values(a.Eval(c)).Select(XPathValues.ToStr)));
                // Truncates toward zero: -2.7 gives -2, while floor would give -3.
                case "int": CheckArgs(1); return Math.Truncate(Num(c, 0));
                case "abs": CheckArgs(1); return Math.Abs(Num(c, 0));
                case "pow": CheckArgs(2); return Math.Pow(Num(c, 0), Num(c, 1));
                case "min":
                case "max":
                    // Takes all values from all arguments with node-sets flattened. No values, or
                    // any value converting to NaN, gives NaN rather than a partial min or max.
                    var nums = Spread(c).Select(XPathValues.ToNumber).ToList();
                    if (nums.Count == 0 || nums.Any(double.IsNaN))
                        return double.NaN;
                    return _name.ToLowerInvariant() == "min" ? nums.Min() : nums.Max();
                case "substr":
                    CheckArgs(2, 3);
                    // Unlike substring(), the start is zero-based and the third argument is an
                    // exclusive end index, not a length: substr("abcdef", 1, 3) gives "bc". The
                    // start is clamped to 0 and the end to the string length.
                    var ss = Str(c, 0); var from = Math.Max(0, (int)Num(c, 1)); var to = _args.Length > 2 ? Math.Min(ss.Length, (int)Num(c, 2)) : ss.Length;
                    return from >= to ? string.Empty : ss.Substring(from, to - from);
                // Only the exact strings "true" and "1" are true; "TRUE" or " 1" are false.
                case "boolean-from-string": CheckArgs(1); var bs = Str(c, 0); return bs == "true" || bs == "1";
                case "today": CheckArgs(0); return CoreTime.Today;
                case "now": CheckArgs(0); return CoreTime.Now;
                case "date":
                case "date-time":
                    CheckArgs(1);
                    var dv = Arg(c, 0);
                    // An empty value passes through as "" instead of raising the "Not a date"
                    // error.
                    if (XPathValues.ToStr(dv).Length == 0)
                        return string.Empty;
                    return XPathValues.ToDate(dv) ?? throw new XPathException("Not a date: " + XPathValues.ToStr(dv));
                case "decimal-date-time":
                // A value that is not a date gives NaN; a date is converted by
                // XPathValues.ToNumber.
                case "decimal-date": CheckArgs(1); return XPathValues.ToNumber(XPathValues.ToDate(Arg(c, 0)) ?? (object)double.NaN);
                case "format-date":
                case "format-date-time":
                    CheckArgs(2);
                    var fd = XPathValues.ToDate(Arg(c, 0));
                    // An unparseable date gives "" rather than an error.
                    return fd.HasValue ? FormatDate(fd.Value, Str(c, 1)) : string.Empty;
                // IsMatch is unanchored, so a pattern matches anywhere in the string unless it
                // uses ^ and $. An invalid pattern makes Regex throw ArgumentException.
                case "regex": CheckArgs(2); return Regex.IsMatch(Str(c, 0), Str(c, 1));
                // app functions
                case "step-iscurrent":
                    CheckArgs(1);
                    // False when the STEP-CURRENT built-in is missing; the step names are compared
                    // ignoring case.
                    return c.Ec.TryGetBuiltIn("STEP-CURRENT", out string step) && string.Equals(step, Str(c, 0), StringComparison.OrdinalIgnoreCase);
                case "imgdate":
                    CheckArgs(0, 1);
                    // Hot data that is not a DateTime, or a call for another field, gives "".
                    return IsHotField(c) && EvaluationContext.GetHotData(HotDataType.ImgDate) is DateTime hd ? hd : string.Empty;
                case "imggeo":
                    CheckArgs(0, 1);
                    // Converted with the invariant culture; null hot data becomes "".
                    return IsHotField(c) ? Convert.ToString(EvaluationContext.GetHotData(HotDataType.GeoPosition), CultureInfo.InvariantCulture) ?? string.Empty : string.Empty;
                case "dscount":
                case "dssum":
                case "dsmin":
                case "dsmax":
                case "dsavg":
                case "dsfirst":
                case "dslast":
                    // Receives the lower-cased name, so the data-source code sees one spelling for
                    // each function.
                    return EvalDataSourceFunction(c, _name.ToLowerInvariant());
            }
            // The fallback applies only to calls without arguments: built-ins are tried before
            // globals, under the name as written, and a null value becomes "".
            if (_args.Length == 0 && (c.Ec.TryGetBuiltIn(_name, out string builtIn) || c.Ec.TryGetGlobalValue(_name, out builtIn)))
                return builtIn ?? string.Empty;
            throw new XPathException("Unknown function: " + _name + "()");
        }

        /// <summary>Hot data belongs to the field named by the optional argument (any field when omitted).</summary>
        private bool IsHotField(XPathContext c)
        {
            // An argument restricts hot data to the field whose name equals HotDataName, ignoring
            // case.
            return _args.Length == 0 || string.Equals(Str(c, 0), EvaluationContext.HotDataName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Because empty entries are removed, "" splits into zero items and count-selected("") is
        /// 0.
        /// </summary>
        private static string[] SplitList(string s) => s.Split(new[] { XFormAnswerDataSerializer.Delimiter }, StringSplitOptions.RemoveEmptyEntries);

        private static string Substring(string s, double start, double length)
        {
            // Both bounds are rounded as in round(). Trace substring("12345", 1.5, 2.6): first =
            // floor(2.0) = 2, last = 2 + floor(3.1) = 5, so positions 2–4 give "234". NaN bounds
            // fail every comparison and give "".
            double first = Math.Floor(start + 0.5), last = first + Math.Floor(length + 0.5);
            var sb = new StringBuilder();
            for (int i = 1; i <= s.Length; i++)
                if (i >= first && i < last)
                    sb.Append(s[i - 1]);
            return sb.ToString();
        }

        private static string Translate(string s, string from, string to)
        {
            var sb = new StringBuilder();
            foreach (var ch in s)
            {
                // The first occurrence in from decides the mapping. A character whose index has no
                // counterpart in to is deleted: translate("abc", "abc", "AB") gives "AB".
                int i = from.IndexOf(ch);
                if (i < 0)
                    sb.Append(ch);
                else if (i < to.Length)
                    sb.Append(to[i]);
            }
            return sb.ToString();
        }

        /// <summary>JavaRosa codes (%Y %y %m %n %b %d %e %H %h %M %S %3 %a); a format without '%' is a .NET format.</summary>
        private static string FormatDate(DateTime d, string format)
        {
            // A format with no '%' is passed to DateTime.ToString with the current culture, for
            // example "yyyy-MM-dd".
            if (!format.Contains("%"))
                return d.ToString(format, CultureInfo.CurrentCulture);
            var sb = new StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                // A trailing lone '%' has no code after it and is copied literally.
                if (format[i] != '%' || i + 1 == format.Length)
                {
                    sb.Append(format[i]);
                    continue;
                }
                char code = format[++i];
                switch (code)
                {
                    case 'Y': sb.Append(d.ToString("yyyy", CultureInfo.InvariantCulture)); break;
                    case 'y': sb.Append(d.ToString("yy", CultureInfo.InvariantCulture)); break;
                    case 'm': sb.Append(d.ToString("MM", CultureInfo.InvariantCulture)); break;
                    // %n, %e and %h are unpadded: March gives "3" where %m gives "03".
                    case 'n': sb.Append(d.Month); break;
                    case 'b': sb.Append(d.ToString("MMM", CultureInfo.CurrentCulture)); break;
                    case 'd': sb.Append(d.ToString("dd", CultureInfo.InvariantCulture)); break;
                    case 'e': sb.Append(d.Day); break;
                    case 'H': sb.Append(d.ToString("HH", CultureInfo.InvariantCulture)); break;
                    case 'h': sb.Append(d.Hour); break;
                    case 'M': sb.Append(d.ToString("mm", CultureInfo.InvariantCulture)); break;
                    case 'S': sb.Append(d.ToString("ss", CultureInfo.InvariantCulture)); break;
                    case '3': sb.Append(d.ToString("fff", CultureInfo.InvariantCulture)); break;
                    case 'a': sb.Append(d.ToString("ddd", CultureInfo.CurrentCulture)); break;
                    // An unknown code is kept with its '%', so "%q" stays "%q".
                    default: sb.Append('%').Append(code); break;
                }
            }
            return sb.ToString();
        }
    }
}

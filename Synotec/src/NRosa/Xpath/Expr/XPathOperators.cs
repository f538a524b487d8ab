/*
 * Implements XPath binary operators over evaluated operand values. Eval short-circuits or and and,
 * evaluating the right side only when needed. For every other operator it evaluates both operands
 * first, then does arithmetic on their numeric values, builds a union of two node-sets, or runs
 * comparisons. A comparison expands both operands to value lists and is true as soon as any pair
 * satisfies Compare. Compare picks a boolean, date, numeric or string comparison from the operand
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NRosa.Core.Model.Instance;

namespace NRosa.Xpath.Expr
{
    internal enum XPathOp { Or, And, Eq, Neq, Lt, Lte, Gt, Gte, Plus, Minus, Mult, Div, Mod, Union }

    /// <summary>
    /// A binary operator: boolean, comparison (node-sets compare each node), arithmetic or union.
    /// </summary>
    internal class XPathBinaryExpr : XPathExpression
    {
        private readonly XPathOp _op;
        private readonly XPathExpression _a, _b;

        public XPathBinaryExpr(XPathOp op, XPathExpression a, XPathExpression b)
        {
            _op = op;
            _a = a;
            _b = b;
        }

        internal override object Eval(XPathContext c)
        {
            switch (_op)
            {
                // Or and and return before both operands are evaluated, so the right side is
                // skipped when the left side decides the result.
                case XPathOp.Or: return XPathValues.ToBoolean(_a.Eval(c)) || XPathValues.ToBoolean(_b.Eval(c));
                case XPathOp.And: return XPathValues.ToBoolean(_a.Eval(c)) && XPathValues.ToBoolean(_b.Eval(c));
            }
            object a = _a.Eval(c), b = _b.Eval(c);
            switch (_op)
            {
                case XPathOp.Plus: return XPathValues.ToNumber(a) + XPathValues.ToNumber(b);
                case XPathOp.Minus: return XPathValues.ToNumber(a) - XPathValues.ToNumber(b);
                case XPathOp.Mult: return XPathValues.ToNumber(a) * XPathValues.ToNumber(b);
                case XPathOp.Div: return XPathValues.ToNumber(a) / XPathValues.ToNumber(b);
                case XPathOp.Mod: return XPathValues.ToNumber(a) % XPathValues.ToNumber(b);
                case XPathOp.Union:
                    // Both sides must be node-sets. Distinct drops nodes present in both, keeping
                    // left nodes first, then new right ones.
                    if (!(a is XPathNodeset na) || !(b is XPathNodeset nb))
                        throw new XPathException("The operands of '|' must be node-sets");
                    // The nodes are not re-sorted into document order.
                    return new XPathNodeset(na.Nodes.Concat(nb.Nodes).Distinct().ToList());
            }
            // comparisons: node-sets compare node by node (an empty one as "")
            foreach (var x in XPathValues.Values(a))
                foreach (var y in XPathValues.Values(b))
                    if (Compare(x, y))
                        return true;
            return false;
        }

        private bool Compare(object a, object b)
        {
            if (_op == XPathOp.Eq || _op == XPathOp.Neq)
            {
                bool eq;
                // Type precedence for = and !=: boolean, then date, then number, then string. For
                // example, "5" = 5.0 compares as numbers, and "abc" = true() compares as booleans.
                if (a is bool || b is bool)
                    eq = XPathValues.ToBoolean(a) == XPathValues.ToBoolean(b);
                else if (a is DateTime || b is DateTime)
                {
                    var da = XPathValues.ToDate(a);
                    var db = XPathValues.ToDate(b);
                    // If either side fails to parse as a date, the comparison falls back to the
                    // two string values.
                    eq = da.HasValue && db.HasValue ? da.Value == db.Value : XPathValues.ToStr(a) == XPathValues.ToStr(b);
                }
                else if (a is double || b is double)
                    eq = XPathValues.ToNumber(a) == XPathValues.ToNumber(b);
                else
                    eq = XPathValues.ToStr(a) == XPathValues.ToStr(b);
                // Because comparisons are existential, != between node-sets is true if any one
                // pair differs, not when all do.
                return _op == XPathOp.Eq ? eq : !eq;
            }
            double x, y;
            // Relational operators with a date on either side compare numeric date values; if
            // either side is not a date, the comparison is false.
            if (a is DateTime || b is DateTime)
            {
                var da = XPathValues.ToDate(a);
                var db = XPathValues.ToDate(b);
                if (!da.HasValue || !db.HasValue)
                    return false;
                x = XPathValues.ToNumber(da.Value);
                y = XPathValues.ToNumber(db.Value);
            }
            else
            {
                x = XPathValues.ToNumber(a);
                y = XPathValues.ToNumber(b);
            }
            switch (_op)
            {
                case XPathOp.Lt: return x < y;
                case XPathOp.Lte: return x <= y;
                case XPathOp.Gt: return x > y;
                // The default covers Gte, the only remaining comparison operator.
                default: return x >= y;
            }
        }

        internal override void CollectReferences(TreeReference contextRef, List<TreeReference> refs)
        {
            _a.CollectReferences(contextRef, refs);
            _b.CollectReferences(contextRef, refs);
        }

        internal override void CollectVariables(List<string> names)
        {
            _a.CollectVariables(names);
            _b.CollectVariables(names);
        }
    }
}

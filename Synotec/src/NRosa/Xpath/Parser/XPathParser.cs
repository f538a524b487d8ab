/*
 * Builds the expression tree from the token list by recursive descent, with one method per
 * precedence level from ParseOr, the loosest, down to ParseUnary, then path and primary
 * expressions. All methods share the token list and the cursor _pos, moving it through Accept,
 * Expect and Next. The closing End token keeps Peek in range. Operators of one level combine left
 * to right, so "8 - 3 - 2" becomes (8 - 3) - 2. Parse rejects empty input and any tokens left
 * after the outermost expression.
 */
using System;
using System.Collections.Generic;
using NRosa.Xpath.Expr;

namespace NRosa.Xpath.Parser
{
    /// <summary>
    /// Recursive-descent parser of XPath 1.0 (with $variables and upper-case, hyphenated
    /// function names) into the expression tree.
    /// </summary>
    internal class XPathParser
    {
        private readonly List<Token> _tokens;
        private int _pos;

        private XPathParser(string text)
        {
            // Null text is treated as empty, which Parse then rejects.
            _tokens = XPathLexer.Tokenize(text ?? string.Empty);
        }

        public static XPathExpression Parse(string text)
        {
            var p = new XPathParser(text);
            // Empty or whitespace-only text has nothing but the End token.
            if (p.Peek.Type == TokenType.End)
                throw new XPathSyntaxException("Empty expression");
            var expr = p.ParseOr();
            // Leftover tokens mean the text held more than one expression, as in "a b".
            if (p.Peek.Type != TokenType.End)
                throw new XPathSyntaxException("Unexpected " + p.Peek + " at " + p.Peek.Position + " in: " + text);
            return expr;
        }

        private Token Peek => _tokens[_pos];

        /// <summary>
        /// Lookahead past the end is clamped to the End token.
        /// </summary>
        private Token PeekAt(int offset) => _tokens[Math.Min(_pos + offset, _tokens.Count - 1)];

        private Token Next() => _tokens[_pos++];

        /// <summary>
        /// Consumes the token only when it matches, so callers can try alternatives in turn.
        /// </summary>
        private bool Accept(TokenType type)
        {
            if (Peek.Type != type)
                return false;
            _pos++;
            return true;
        }

        private void Expect(TokenType type, string what)
        {
            if (!Accept(type))
                throw new XPathSyntaxException(what + " expected but found " + Peek + " at " + Peek.Position);
        }

        /// <summary>
        /// Levels from loosest to tightest: or, and, equality, relational, additive,
        /// multiplicative, then unary minus and union.
        /// </summary>
        private XPathExpression ParseOr()
        {
            var e = ParseAnd();
            while (Accept(TokenType.Or))
                e = new XPathBinaryExpr(XPathOp.Or, e, ParseAnd());
            return e;
        }

        private XPathExpression ParseAnd()
        {
            var e = ParseEquality();
            while (Accept(TokenType.And))
                e = new XPathBinaryExpr(XPathOp.And, e, ParseEquality());
            return e;
        }

        private XPathExpression ParseEquality()
        {
            var e = ParseRelational();
            while (true)
            {
                if (Accept(TokenType.Eq))
                    e = new XPathBinaryExpr(XPathOp.Eq, e, ParseRelational());
                else if (Accept(TokenType.Neq))
                    e = new XPathBinaryExpr(XPathOp.Neq, e, ParseRelational());
                else
                    return e;
            }
        }

        private XPathExpression ParseRelational()
        {
            var e = ParseAdditive();
            while (true)
            {
                XPathOp op;
                switch (Peek.Type)
                {
                    case TokenType.Lt: op = XPathOp.Lt; break;
                    case TokenType.Lte: op = XPathOp.Lte; break;
                    case TokenType.Gt: op = XPathOp.Gt; break;
                    case TokenType.Gte: op = XPathOp.Gte; break;
                    default: return e;
                }
                // The operator is consumed only after the switch matched it; any other token ends
                // the level.
                _pos++;
                e = new XPathBinaryExpr(op, e, ParseAdditive());
            }
        }

        private XPathExpression ParseAdditive()
        {
            var e = ParseMultiplicative();
            while (true)
            {
                if (Accept(TokenType.Plus))
                    e = new XPathBinaryExpr(XPathOp.Plus, e, ParseMultiplicative());
                else if (Accept(TokenType.Minus))
                    e = new XPathBinaryExpr(XPathOp.Minus, e, ParseMultiplicative());
                else
                    return e;
            }
        }

        private XPathExpression ParseMultiplicative()
        {
            var e = ParseUnary();
            while (true)
            {
                if (Accept(TokenType.Mult))
                    e = new XPathBinaryExpr(XPathOp.Mult, e, ParseUnary());
                else if (Accept(TokenType.Div))
                    e = new XPathBinaryExpr(XPathOp.Div, e, ParseUnary());
                else if (Accept(TokenType.Mod))
                    e = new XPathBinaryExpr(XPathOp.Mod, e, ParseUnary());
                else
                    return e;
            }
        }

        private XPathExpression ParseUnary()
        {
            // Minus recurses into itself, so "--a" is -(-a), and it binds tighter than '*': "-a *
            // b" is (-a) * b. It wraps a following union too: "-a | b" is -(a | b).
            if (Accept(TokenType.Minus))
                return new XPathUnaryMinus(ParseUnary());
            var e = ParsePathExpr();
            while (Accept(TokenType.Union))
                e = new XPathBinaryExpr(XPathOp.Union, e, ParsePathExpr());
            return e;
        }

        /// <summary>
        /// These names take parentheses but are node tests, not function calls.
        /// </summary>
        private static bool IsNodeType(string name) => name == "node" || name == "text" || name == "comment" || name == "processing-instruction";

        private XPathExpression ParsePathExpr()
        {
            var t = Peek;
            // A filter expression starts with a variable, '(', a literal, or a name followed by
            // '(' that is not a node type. So "count(x)" is a call while "text()" is a step.
            bool primary = t.Type == TokenType.Variable || t.Type == TokenType.LParen || t.Type == TokenType.String || t.Type == TokenType.Number
                || (t.Type == TokenType.Name && PeekAt(1).Type == TokenType.LParen && !IsNodeType(t.Text));
            if (!primary)
                return ParseLocationPath();
            var filter = ParsePrimary();
            // Predicates can follow a primary, as in "$set[1]", and wrap it in a filter.
            var predicates = ParsePredicates();
            if (predicates.Count > 0)
                filter = new XPathFilterExpr(filter, predicates);
            // A following '/' or '//' continues as a path from the filter's result, as in "$v/a".
            if (Peek.Type != TokenType.Slash && Peek.Type != TokenType.DoubleSlash)
                return filter;
            var steps = new List<XPathStep>();
            // Next consumes the slash; for '//' ParseRelativePath inserts the descendant-or-self
            // step.
            ParseRelativePath(steps, Next().Type == TokenType.DoubleSlash);
            return new XPathPathExpr(false, filter, steps);
        }

        private XPathExpression ParsePrimary()
        {
            var t = Next();
            switch (t.Type)
            {
                case TokenType.Variable: return new XPathVariableReference(t.Text);
                case TokenType.String: return new XPathStringLiteral(t.Text);
                case TokenType.Number: return new XPathNumericLiteral(t.Number);
                case TokenType.LParen:
                    var e = ParseOr();
                    Expect(TokenType.RParen, "')'");
                    return e;
                default:
                    // A function name was consumed by Next, so '(' must follow. Each argument is a
                    // full expression, separated by commas.
                    Expect(TokenType.LParen, "'('");
                    var args = new List<XPathExpression>();
                    if (!Accept(TokenType.RParen))
                    {
                        do
                            args.Add(ParseOr());
                        while (Accept(TokenType.Comma));
                        Expect(TokenType.RParen, "')' or ','");
                    }
                    return new XPathFuncExpr(t.Text, args.ToArray());
            }
        }

        private List<XPathExpression> ParsePredicates()
        {
            var predicates = new List<XPathExpression>();
            // Each bracket holds a full expression; predicates keep their source order.
            while (Accept(TokenType.LBracket))
            {
                predicates.Add(ParseOr());
                Expect(TokenType.RBracket, "']'");
            }
            return predicates;
        }

        private XPathExpression ParseLocationPath()
        {
            var steps = new List<XPathStep>();
            // "/" alone is the root; it is followed by a path only when a step can start next.
            if (Accept(TokenType.Slash))
            {
                if (IsStepStart(Peek))
                    ParseRelativePath(steps, false);
                return new XPathPathExpr(true, null, steps);
            }
            // "//a" is absolute with a leading descendant-or-self::node() step.
            if (Accept(TokenType.DoubleSlash))
            {
                ParseRelativePath(steps, true);
                return new XPathPathExpr(true, null, steps);
            }
            ParseRelativePath(steps, false);
            return new XPathPathExpr(false, null, steps);
        }

        private static bool IsStepStart(Token t)
        {
            // After '/', '*' is a Name token, since Slash does not put the lexer in operator
            // position.
            return t.Type == TokenType.Name || t.Type == TokenType.At || t.Type == TokenType.Dot || t.Type == TokenType.DotDot;
        }

        /// <summary>
        /// Reads steps separated by '/' or '//'. Each '//' adds a descendant-or-self::node() step
        /// before the next one, so "a//b" gives the steps a, descendant-or-self::node() and b.
        /// </summary>
        private void ParseRelativePath(List<XPathStep> steps, bool descendant)
        {
            while (true)
            {
                if (descendant)
                    steps.Add(new XPathStep { Axis = XPathAxis.DescendantOrSelf, Test = XPathNodeTest.Node });
                steps.Add(ParseStep());
                if (Accept(TokenType.Slash))
                    descendant = false;
                else if (Accept(TokenType.DoubleSlash))
                    descendant = true;
                else
                    return;
            }
        }

        private XPathStep ParseStep()
        {
            // The '.' and '..' abbreviations take no predicates here, so "..[1]" leaves '[' unread
            // for Parse to report.
            if (Accept(TokenType.Dot))
                return new XPathStep { Axis = XPathAxis.Self, Test = XPathNodeTest.Node };
            if (Accept(TokenType.DotDot))
                return new XPathStep { Axis = XPathAxis.Parent, Test = XPathNodeTest.Node };
            var step = new XPathStep { Axis = XPathAxis.Child };
            if (Accept(TokenType.At))
                step.Axis = XPathAxis.Attribute;
            else if (Peek.Type == TokenType.Name && PeekAt(1).Type == TokenType.DoubleColon)
            {
                step.Axis = ParseAxis(Next().Text);
                _pos++;
            }
            var t = Next();
            if (t.Type != TokenType.Name)
                throw new XPathSyntaxException("Step expected but found " + t + " at " + t.Position);
            // The lexer emits '*' as a Name token, which becomes the any-name test.
            if (t.Text == "*")
                step.Test = XPathNodeTest.Any;
            else if (IsNodeType(t.Text) && Peek.Type == TokenType.LParen)
            {
                _pos++;
                Expect(TokenType.RParen, "')'");
                step.Test = XPathNodeTest.Node;
                if (t.Text != "node")
                    step.Axis = XPathAxis.Self;
            }
            else
            {
                // Every other name, including a prefixed one such as "jr:x" or "ns:*", is kept as
                // written as a name test.
                step.Test = XPathNodeTest.Name;
                step.Name = t.Text;
            }
            step.Predicates = ParsePredicates();
            return step;
        }

        private static XPathAxis ParseAxis(string name)
        {
            // Only these axis names are accepted; any other, such as following or namespace,
            // throws.
            switch (name)
            {
                case "child": return XPathAxis.Child;
                case "attribute": return XPathAxis.Attribute;
                case "self": return XPathAxis.Self;
                case "parent": return XPathAxis.Parent;
                case "descendant": return XPathAxis.Descendant;
                case "descendant-or-self": return XPathAxis.DescendantOrSelf;
                case "ancestor": return XPathAxis.Ancestor;
                case "ancestor-or-self": return XPathAxis.AncestorOrSelf;
                case "following-sibling": return XPathAxis.FollowingSibling;
                case "preceding-sibling": return XPathAxis.PrecedingSibling;
                default: throw new XPathSyntaxException("Unsupported axis: " + name);
            }
        }
    }
}

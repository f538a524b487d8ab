/*
 * Turns XPath text into a flat list of tokens in one left-to-right pass, always closing the list
 * with an End token. Each token keeps its start offset for error messages and its source text;
 * Number tokens also hold the parsed value. Whether '*' or the words and, or, div and mod are
 * operators depends only on the previous token, as judged by IsOperatorPosition. ReadQName reads
 * names for both names and $variables. Any character that cannot start a token throws
 * XPathSyntaxException with its offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NRosa.Xpath.Parser
{
    /// <summary>
    /// End is appended after the last real token so the parser can always peek one token without a
    /// bounds check.
    /// </summary>
    internal enum TokenType
    {
        Number, String, Name, Variable, LParen, RParen, LBracket, RBracket, Dot, DotDot, At, Comma, DoubleColon,
        Slash, DoubleSlash, Union, Plus, Minus, Eq, Neq, Lt, Lte, Gt, Gte, Mult, And, Or, Div, Mod, End
    }

    /// <summary>
    /// Number is set only for Number tokens; Position is the offset of the token's first character.
    /// </summary>
    internal class Token
    {
        public TokenType Type;
        public string Text;
        public double Number;
        public int Position;
        /// <summary>
        /// Used in parser error messages, so the end shows as words rather than as an empty quote.
        /// </summary>
        public override string ToString() => Type == TokenType.End ? "end of expression" : "'" + Text + "'";
    }

    /// <summary>
    /// Splits XPath text into tokens. Names are NCNames (letters, digits, '_', '-', '.') with an
    /// optional prefix, so STEP-ISCURRENT is one name; '*' and and/or/div/mod are operators only
    /// where XPath 1.0 says so.
    /// </summary>
    internal static class XPathLexer
    {
        public static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (true)
            {
                // Whitespace only separates tokens and is never emitted.
                while (i < text.Length && char.IsWhiteSpace(text[i]))
                    i++;
                if (i >= text.Length)
                    break;
                char ch = text[i];
                int start = i;
                Token t = new Token { Position = start };
                // One character of lookahead; '\0' stands past the end and matches no case below.
                char next = i + 1 < text.Length ? text[i + 1] : '\0';
                // A number starts with a digit or with '.' plus a digit, so ".5" is a number while
                // "." and ".." are steps. There is no sign or exponent: "-3" is Minus then 3, and
                // "1e3" is 1 then the name "e3".
                if (char.IsDigit(ch) || (ch == '.' && char.IsDigit(next)))
                {
                    while (i < text.Length && char.IsDigit(text[i]))
                        i++;
                    // At most one decimal point is taken: "1.2.3" lexes as 1.2 then .3.
                    if (i < text.Length && text[i] == '.')
                    {
                        i++;
                        while (i < text.Length && char.IsDigit(text[i]))
                            i++;
                    }
                    t.Type = TokenType.Number;
                    t.Text = text.Substring(start, i - start);
                    // A trailing point still parses: "5." gives 5.
                    t.Number = double.Parse(t.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                }
                else if (ch == '\'' || ch == '"')
                {
                    // Strings have no escapes and end at the next quote of the same kind, so a
                    // literal holding an apostrophe must be written in double quotes.
                    int end = text.IndexOf(ch, i + 1);
                    if (end < 0)
                        throw new XPathSyntaxException("Unterminated string literal at " + start);
                    t.Type = TokenType.String;
                    t.Text = text.Substring(i + 1, end - i - 1);
                    i = end + 1;
                }
                else if (ch == '$')
                {
                    // Skips '$'. ReadQName gives null when no name starts there, as in "$1".
                    i++;
                    string name = ReadQName(text, ref i);
                    if (name == null)
                        throw new XPathSyntaxException("Variable name expected at " + start);
                    t.Type = TokenType.Variable;
                    t.Text = name;
                }
                else if (IsNameStart(ch))
                {
                    string name = ReadQName(text, ref i);
                    t.Type = TokenType.Name;
                    t.Text = name;
                    // A word right after an operand is an operator: in "a and b" it is And. At the
                    // start or after "/" it stays a name, so "/and" is a child step.
                    if (IsOperatorPosition(tokens))
                    {
                        switch (name)
                        {
                            case "and": t.Type = TokenType.And; break;
                            case "or": t.Type = TokenType.Or; break;
                            case "div": t.Type = TokenType.Div; break;
                            case "mod": t.Type = TokenType.Mod; break;
                        }
                    }
                }
                else
                {
                    // The first character is consumed before the switch, so two-character tokens
                    // only add one more step.
                    i++;
                    switch (ch)
                    {
                        case '(': t.Type = TokenType.LParen; break;
                        case ')': t.Type = TokenType.RParen; break;
                        case '[': t.Type = TokenType.LBracket; break;
                        case ']': t.Type = TokenType.RBracket; break;
                        case '@': t.Type = TokenType.At; break;
                        case ',': t.Type = TokenType.Comma; break;
                        case '|': t.Type = TokenType.Union; break;
                        case '+': t.Type = TokenType.Plus; break;
                        case '-': t.Type = TokenType.Minus; break;
                        case '=': t.Type = TokenType.Eq; break;
                        // Only reached when '.' is not followed by a digit.
                        case '.':
                            t.Type = next == '.' ? TokenType.DotDot : TokenType.Dot;
                            if (next == '.') i++;
                            break;
                        // A single colon is only valid inside a name read by ReadQName; here only
                        // the "::" axis separator is accepted.
                        case ':':
                            if (next != ':')
                                throw new XPathSyntaxException("Unexpected ':' at " + start);
                            t.Type = TokenType.DoubleColon;
                            i++;
                            break;
                        case '/':
                            t.Type = next == '/' ? TokenType.DoubleSlash : TokenType.Slash;
                            if (next == '/') i++;
                            break;
                        case '!':
                            if (next != '=')
                                throw new XPathSyntaxException("Unexpected '!' at " + start);
                            t.Type = TokenType.Neq;
                            i++;
                            break;
                        case '<':
                            t.Type = next == '=' ? TokenType.Lte : TokenType.Lt;
                            if (next == '=') i++;
                            break;
                        case '>':
                            t.Type = next == '=' ? TokenType.Gte : TokenType.Gt;
                            if (next == '=') i++;
                            break;
                        case '*':
                            t.Type = IsOperatorPosition(tokens) ? TokenType.Mult : TokenType.Name;
                            break;
                        default:
                            throw new XPathSyntaxException("Unexpected character '" + ch + "' at " + start);
                    }
                    t.Text = text.Substring(start, i - start);
                }
                tokens.Add(t);
            }
            // End sits at text.Length so "end of expression" errors report the right offset.
            tokens.Add(new Token { Type = TokenType.End, Position = text.Length, Text = string.Empty });
            return tokens;
        }

        /// <summary>XPath 1.0 3.7: after a token that ends an operand, '*' and NCNames are operators.</summary>
        private static bool IsOperatorPosition(List<Token> tokens)
        {
            if (tokens.Count == 0)
                return false;
            // Tokens that can end an operand. After anything else, such as '(', '[', ',', '@',
            // '::' or an operator, the next '*' or word starts an operand.
            switch (tokens[tokens.Count - 1].Type)
            {
                case TokenType.Number:
                case TokenType.String:
                case TokenType.Name:
                case TokenType.Variable:
                case TokenType.RParen:
                case TokenType.RBracket:
                case TokenType.Dot:
                case TokenType.DotDot:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Digits, '-' and '.' cannot begin a name.
        /// </summary>
        private static bool IsNameStart(char ch) => char.IsLetter(ch) || ch == '_';

        /// <summary>
        /// Because '-' and '.' are name characters, "a-b" is one name and not a subtraction; it
        /// must be written "a - b".
        /// </summary>
        private static bool IsNameChar(char ch) => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '.';

        /// <summary>
        /// Reads an NCName, then either ":local" for a prefixed name such as "jr:x" or ":*" for a
        /// prefix wildcard. Both checks need a character after the colon, so "child::x" leaves "::"
        /// for the DoubleColon token.
        /// </summary>
        private static string ReadQName(string text, ref int i)
        {
            if (i >= text.Length || !IsNameStart(text[i]))
                return null;
            var sb = new StringBuilder();
            while (i < text.Length && IsNameChar(text[i]))
                sb.Append(text[i++]);
            if (i + 1 < text.Length && text[i] == ':' && IsNameStart(text[i + 1]))
            {
                sb.Append(text[i++]);
                while (i < text.Length && IsNameChar(text[i]))
                    sb.Append(text[i++]);
            }
            else if (i + 1 < text.Length && text[i] == ':' && text[i + 1] == '*')
            {
                sb.Append(":*");
                i += 2;
            }
            return sb.ToString();
        }
    }
}

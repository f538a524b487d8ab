/*
 * Swaps single and double quotes for the text tokens #q; and #d; and back again, as string
 * extension methods that share one table of escape pairs; a caller can limit the work to one kind
 * of quote or apply every pair.
 */
using System;
using System.Collections.Generic;

namespace Synotec.Common.Utils
{
    public static class EscapeStringExtensions
    {
        private struct EscapePair
        {
            public string Unescaped;
            public string Escaped;

            public EscapePair(string unescaped, string escaped)
            {
                Unescaped = unescaped;
                Escaped = escaped;
            }
        }

        /// <summary>
        /// Neither token contains a quote character, so the order in which the dictionary yields
        /// the pairs does not change the result.
        /// </summary>
        static Dictionary<StringEscapeType, EscapePair> EscapePairs = new Dictionary<StringEscapeType, EscapePair>
        {
            { StringEscapeType.SingleQuote, new EscapePair("'", "#q;") },
            { StringEscapeType.DoubleQuote, new EscapePair("\"", "#d;") }
        };

        public static string Escape(this string s, StringEscapeType? type = null)
        {
            // Null and empty input come back unchanged instead of reaching Replace.
            if (String.IsNullOrEmpty(s))
            {
                return s;
            }

            if (type != null)
            {
                // A StringEscapeType with no entry in the table makes the dictionary indexer throw
                // KeyNotFoundException.
                var escpair = EscapePairs[type.Value];
                return s.Replace(escpair.Unescaped, escpair.Escaped);
            }

            foreach (var pair in EscapePairs.Values)
            {
                // Example: it's "x" becomes it#q;s #d;x#d;.
                s = s.Replace(pair.Unescaped, pair.Escaped);
            }

            return s;
        }

        public static string Unescape(this string s, StringEscapeType? type = null)
        {
            if (String.IsNullOrEmpty(s))
            {
                return s;
            }

            if (type != null)
            {
                var escpair = EscapePairs[type.Value];
                return s.Replace(escpair.Escaped, escpair.Unescaped);
            }

            foreach (var pair in EscapePairs.Values)
            {
                // A #q; or #d; that was already in the text before escaping is also turned into a
                // quote here.
                s = s.Replace(pair.Escaped, pair.Unescaped);
            }

            return s;
        }
    }
}

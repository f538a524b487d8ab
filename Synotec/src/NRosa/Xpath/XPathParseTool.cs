using System;
using NRosa.Xpath.Expr;

namespace NRosa.Xpath
{
    /// <summary>
    /// Entry point of the XPath parser (in NRosa.Xpath: FormulaUtils imports only NRosa.Xpath and NRosa.Xpath.Expr).
    /// </summary>
    public static class XPathParseTool
    {
        /// <summary>Parses an expression; throws XPathSyntaxException when it is malformed.</summary>
        public static XPathExpression ParseXPath(string xpath) => Parser.XPathParser.Parse(xpath);
    }
}

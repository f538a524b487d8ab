using System;

namespace NRosa.Xpath.Parser
{
    /// <summary>
    /// The text is not a well-formed XPath expression.
    /// </summary>
    public class XPathSyntaxException : Exception
    {
        public XPathSyntaxException() { }
        public XPathSyntaxException(string message) : base(message) { }
    }
}

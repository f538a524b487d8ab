using System;

namespace NRosa.Xpath
{
    /// <summary>
    /// Any error while evaluating an XPath expression (type mismatch, unknown function or variable, bad argument).
    /// </summary>
    public class XPathException : Exception
    {
        public XPathException() { }
        public XPathException(string message) : base(message) { }
    }
}

using System;

namespace NRosa.Xform.Parse
{
    /// <summary>The layout is not a form this engine can read.</summary>
    public class XFormParseException : Exception
    {
        public XFormParseException() { }
        public XFormParseException(string message) : base(message) { }
    }
}

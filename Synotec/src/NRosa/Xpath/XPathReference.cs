using System;
using NRosa.Core.Model.Instance;
using NRosa.Xpath.Expr;

namespace NRosa.Xpath
{
    /// <summary>
    /// A bind or control reference (a path) and its generic tree reference.
    /// </summary>
    public class XPathReference
    {
        public XPathReference(TreeReference treeRef)
        {
            TreeRef = treeRef;
        }

        /// <summary>Parses a path; throws XPathSyntaxException, or XPathException when the text is not a simple path.</summary>
        public XPathReference(string path)
        {
            var expr = XPathParseTool.ParseXPath(path) as XPathPathExpr;
            TreeRef = expr?.GetReference() ?? throw new XPathException("Not a valid node reference: " + path);
        }

        /// <summary>Generic (unbound) reference of the bind.</summary>
        public TreeReference TreeRef { get; }

        public override bool Equals(object obj) => obj is XPathReference other && Equals(TreeRef, other.TreeRef);

        public override int GetHashCode() => TreeRef?.GetHashCode() ?? 0;

        public override string ToString() => TreeRef?.ToString();
    }
}

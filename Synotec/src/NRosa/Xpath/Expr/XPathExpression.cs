using System;
using System.Collections.Generic;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Instance;

namespace NRosa.Xpath.Expr
{
    /// <summary>
    /// A parsed XPath expression. Results are string, double, bool, DateTime or XPathNodeset.
    /// </summary>
    public abstract class XPathExpression
    {
        /// <summary>Evaluates against the instance (may be null: paths then fail, the rest works).</summary>
        public object Eval(FormInstance model, EvaluationContext ec)
        {
            return Eval(new XPathContext(model, ec ?? new EvaluationContext()));
        }

        internal abstract object Eval(XPathContext c);

        /// <summary>Paths this expression reads, relative ones anchored at contextRef; generic (unbound) references.</summary>
        public List<TreeReference> GetReferences(TreeReference contextRef)
        {
            var refs = new List<TreeReference>();
            CollectReferences(contextRef, refs);
            return refs;
        }

        /// <summary>Names of the $variables this expression reads.</summary>
        public List<string> GetVariableNames()
        {
            var names = new List<string>();
            CollectVariables(names);
            return names;
        }

        internal virtual void CollectReferences(TreeReference contextRef, List<TreeReference> refs) { }

        internal virtual void CollectVariables(List<string> names) { }
    }

    /// <summary>
    /// An ordered set of instance nodes, the result of a path.
    /// </summary>
    public class XPathNodeset
    {
        public XPathNodeset(List<TreeElement> nodes)
        {
            Nodes = nodes;
        }

        public List<TreeElement> Nodes { get; }

        public int Count => Nodes.Count;
    }

    /// <summary>Where an expression is evaluated: instance, context, context node, position and size.</summary>
    internal class XPathContext
    {
        /// <summary>Stands for the document above the root element.</summary>
        public static readonly TreeElement Document = new TreeElement("#document");

        public XPathContext(FormInstance instance, EvaluationContext ec)
        {
            Instance = instance;
            Ec = ec;
            if (instance != null)
                Node = ec.ContextRef == null || ec.ContextRef.Size == 0 ? Document : instance.GetElementForRef(ec.ContextRef);
            Position = 1;
            Size = 1;
        }

        private XPathContext() { }

        public FormInstance Instance { get; private set; }
        public EvaluationContext Ec { get; private set; }
        public TreeElement Node { get; private set; }
        public int Position { get; private set; }
        public int Size { get; private set; }

        public XPathContext For(TreeElement node, int position, int size)
        {
            return new XPathContext { Instance = Instance, Ec = Ec, Node = node, Position = position, Size = size };
        }

        public TreeReference ContextRef => Node != null && Node != Document ? Node.GetRef() : Ec.ContextRef;
    }

    internal class XPathStringLiteral : XPathExpression
    {
        public readonly string Value;
        public XPathStringLiteral(string value) { Value = value; }
        internal override object Eval(XPathContext c) => Value;
    }

    internal class XPathNumericLiteral : XPathExpression
    {
        public readonly double Value;
        public XPathNumericLiteral(double value) { Value = value; }
        internal override object Eval(XPathContext c) => Value;
    }

    internal class XPathUnaryMinus : XPathExpression
    {
        private readonly XPathExpression _a;
        public XPathUnaryMinus(XPathExpression a) { _a = a; }
        internal override object Eval(XPathContext c) => -XPathValues.ToNumber(_a.Eval(c));
        internal override void CollectReferences(TreeReference contextRef, List<TreeReference> refs) => _a.CollectReferences(contextRef, refs);
        internal override void CollectVariables(List<string> names) => _a.CollectVariables(names);
    }
}

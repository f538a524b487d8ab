using System;
using System.Collections.Generic;
using System.Linq;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Instance;
using NRosa.Xpath.Expr;

namespace NRosa.Xpath
{
    /// <summary>
    /// A parsed condition or calculation, evaluated as a boolean (Eval) or unconverted (EvalRaw).
    /// </summary>
    public class XPathConditional
    {
        /// <summary>Parses; throws XPathSyntaxException.</summary>
        public XPathConditional(string xpath)
        {
            XPath = xpath;
            Expression = XPathParseTool.ParseXPath(xpath);
        }

        public string XPath { get; }

        public XPathExpression Expression { get; }

        public bool Eval(FormInstance model, EvaluationContext ec) => XPathValues.ToBoolean(Expression.Eval(model, ec));

        /// <summary>Result as string, double, bool, DateTime or XPathNodeset.</summary>
        public object EvalRaw(FormInstance model, EvaluationContext ec) => Expression.Eval(model, ec);

        /// <summary>
        /// Generic references of the nodes the expression depends on: its paths anchored at
        /// contextRef, and the nodes its $variables name in the instance.
        /// </summary>
        public List<TreeReference> GetTriggers(TreeReference contextRef, FormInstance instance)
        {
            var refs = Expression.GetReferences(contextRef);
            if (instance != null)
                foreach (var name in Expression.GetVariableNames())
                    foreach (var node in instance.FindByDataName(name))
                    {
                        var r = node.GetRef().GenericRef();
                        if (!refs.Contains(r))
                            refs.Add(r);
                    }
            return refs;
        }

        public override bool Equals(object obj) => obj is XPathConditional other && other.XPath == XPath;

        public override int GetHashCode() => XPath?.GetHashCode() ?? 0;

        public override string ToString() => XPath;
    }
}

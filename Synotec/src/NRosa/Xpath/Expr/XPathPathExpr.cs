/*
 * Evaluates location paths, variables and filtered expressions against a form instance tree, and
 * derives the instance references they depend on. A path starts from the result of a filter
 * expression, the virtual document node, or the context node. Each step maps every current node
 * through its axis, keeps nodes passing the step's node test, and applies the step's predicates.
 * The results of a step are merged without duplicates before the next step runs. Children of
 * template nodes are hidden from the tree walk, and the instance root hangs under
 * XPathContext.Document. GetReference and CollectReferences turn simple paths into generic
 * TreeReferences for dependency tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NRosa.Core.Model.Instance;

namespace NRosa.Xpath.Expr
{
    internal enum XPathAxis { Child, Attribute, Self, Parent, Descendant, DescendantOrSelf, Ancestor, AncestorOrSelf, FollowingSibling, PrecedingSibling }

    internal enum XPathNodeTest { Name, Any, Node }

    /// <summary>
    /// One location step, evaluated by XPathPathExpr.
    /// </summary>
    internal class XPathStep
    {
        public XPathAxis Axis;
        public XPathNodeTest Test;
        public string Name;
        public List<XPathExpression> Predicates = new List<XPathExpression>();

        public bool Matches(TreeElement node)
        {
            switch (Test)
            {
                // An exact name match wins first. "p:x" also matches a node named "x", since
                // prefixes are ignored, and "p:*" matches any node with a non-null name. A colon
                // at index 0 never matches this way.
                case XPathNodeTest.Name:
                    if (node.Name == Name)
                        return true;
                    int colon = Name.IndexOf(':');
                    return colon > 0 && (Name.EndsWith(":*") ? node.Name != null : node.Name == Name.Substring(colon + 1));
                case XPathNodeTest.Any:
                    // "*" matches every real node but never the virtual document node.
                    return node != XPathContext.Document;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// A location path: absolute, relative to the context node, or following a filter
    /// expression; each step has an axis, a node test and predicates.
    /// </summary>
    internal class XPathPathExpr : XPathExpression
    {
        public readonly bool Absolute;
        public readonly XPathExpression Filter;
        public readonly List<XPathStep> Steps;

        public XPathPathExpr(bool absolute, XPathExpression filter, List<XPathStep> steps)
        {
            Absolute = absolute;
            Filter = filter;
            Steps = steps;
        }

        internal override object Eval(XPathContext c)
        {
            // The nodes reached so far; each step replaces the list.
            List<TreeElement> current;
            if (Filter != null)
            {
                var v = Filter.Eval(c);
                if (!(v is XPathNodeset ns))
                    throw new XPathException("A path can only follow a node-set");
                current = ns.Nodes;
            }
            else
            {
                if (c.Instance == null)
                    throw new XPathException("No form instance to evaluate the path " + ToString() + " in");
                // A relative path with no context node starts from an empty list, so it evaluates
                // to an empty node-set.
                current = Absolute ? new List<TreeElement> { XPathContext.Document } : c.Node == null ? new List<TreeElement>() : new List<TreeElement> { c.Node };
            }
            foreach (var step in Steps)
            {
                var next = new List<TreeElement>();
                foreach (var node in current)
                    foreach (var n in ApplyPredicates(c, step.Predicates, AxisNodes(c, node, step.Axis).Where(step.Matches).ToList()))
                        if (!next.Contains(n))
                            next.Add(n);
                current = next;
            }
            return new XPathNodeset(current);
        }

        internal static List<TreeElement> ApplyPredicates(XPathContext c, List<XPathExpression> predicates, List<TreeElement> nodes)
        {
            foreach (var p in predicates)
            {
                var kept = new List<TreeElement>();
                for (int i = 0; i < nodes.Count; i++)
                {
                    // Each predicate sees the node with its 1-based position among the nodes
                    // surviving the previous predicate, so [@a][2] takes the second node that has
                    // @a.
                    var r = p.Eval(c.For(nodes[i], i + 1, nodes.Count));
                    // A numeric result selects by position: [2] keeps only the node at position 2.
                    // Any other result is converted to a boolean.
                    if (r is double d ? d == i + 1 : XPathValues.ToBoolean(r))
                        kept.Add(nodes[i]);
                }
                nodes = kept;
            }
            return nodes;
        }

        private static IEnumerable<TreeElement> Children(XPathContext c, TreeElement node)
        {
            // The virtual document node has the instance root as its single child, or no child
            // when there is no root.
            if (node == XPathContext.Document)
            {
                if (c.Instance?.GetRoot() != null)
                    yield return c.Instance.GetRoot();
                yield break;
            }
            for (int i = 0; i < node.GetNumChildren(); i++)
                if (!node.GetChildAt(i).IsTemplate)
                    yield return node.GetChildAt(i);
        }

        private static TreeElement ParentOf(XPathContext c, TreeElement node)
        {
            if (node == XPathContext.Document)
                return null;
            // A node without a parent counts as a child of the document only when it is the
            // instance root; otherwise it has no parent.
            return node.Parent ?? (node == c.Instance?.GetRoot() ? XPathContext.Document : null);
        }

        private static IEnumerable<TreeElement> Descendants(XPathContext c, TreeElement node)
        {
            foreach (var child in Children(c, node))
            {
                yield return child;
                foreach (var d in Descendants(c, child))
                    yield return d;
            }
        }

        private static IEnumerable<TreeElement> AxisNodes(XPathContext c, TreeElement node, XPathAxis axis)
        {
            switch (axis)
            {
                case XPathAxis.Child: return Children(c, node);
                case XPathAxis.Attribute: return node == XPathContext.Document ? Enumerable.Empty<TreeElement>() : node.GetAttributes();
                case XPathAxis.Self: return new[] { node };
                case XPathAxis.Parent:
                    var p = ParentOf(c, node);
                    return p == null ? Enumerable.Empty<TreeElement>() : new[] { p };
                case XPathAxis.Descendant: return Descendants(c, node);
                // The node itself comes first, then a depth-first, pre-order walk of its
                // descendants.
                case XPathAxis.DescendantOrSelf: return new[] { node }.Concat(Descendants(c, node));
                case XPathAxis.Ancestor:
                case XPathAxis.AncestorOrSelf:
                    var list = new List<TreeElement>();
                    // Ancestors are collected nearest first, up to and including the document
                    // node.
                    for (var a = axis == XPathAxis.Ancestor ? ParentOf(c, node) : node; a != null; a = ParentOf(c, a))
                        list.Add(a);
                    return list;
                default:
                    var parent = ParentOf(c, node);
                    if (parent == null)
                        return Enumerable.Empty<TreeElement>();
                    var siblings = Children(c, parent).ToList();
                    int idx = siblings.IndexOf(node);
                    // Preceding siblings are returned nearest first. If the node is not among its
                    // parent's children, idx is -1, so following-sibling yields all the children
                    // and preceding-sibling yields none.
                    return axis == XPathAxis.FollowingSibling ? siblings.Skip(idx + 1) : siblings.Take(Math.Max(idx, 0)).Reverse();
            }
        }

        /// <summary>The path as a generic reference (null when it cannot be one: other axes or a filter start).</summary>
        public TreeReference GetReference()
        {
            // Only paths made of child or attribute name steps, plus "." and "..", can be
            // expressed as a reference.
            if (Filter != null)
                return null;
            var r = Absolute ? TreeReference.RootRef() : TreeReference.SelfRef();
            foreach (var s in Steps)
            {
                if (s.Axis == XPathAxis.Self && s.Test == XPathNodeTest.Node)
                    continue;
                if (s.Axis == XPathAxis.Parent && s.Test == XPathNodeTest.Node)
                {
                    // ".." drops the last level when there is one; on a relative reference with no
                    // levels left, it raises RefLevel instead. For example, "../x" relative gives
                    // a reference one level up with step x.
                    if (r.Size > 0)
                        r = r.GetParentRef();
                    else if (!Absolute)
                        r.RefLevel++;
                    continue;
                }
                if (s.Test != XPathNodeTest.Name || (s.Axis != XPathAxis.Child && s.Axis != XPathAxis.Attribute))
                    return null;
                // Steps are added unbound (attributes use IndexAttribute), so the reference stands
                // for every repeat instance.
                r.Add(s.Name, s.Axis == XPathAxis.Attribute ? TreeReference.IndexAttribute : TreeReference.IndexUnbound);
            }
            return r;
        }

        internal override void CollectReferences(TreeReference contextRef, List<TreeReference> refs)
        {
            Filter?.CollectReferences(contextRef, refs);
            var r = GetReference();
            // The path reference is anchored on the context reference and made generic; a null
            // context or an unanchorable path adds nothing.
            var anchored = r?.Anchor(contextRef)?.GenericRef();
            if (anchored != null && !refs.Contains(anchored))
                refs.Add(anchored);
            // stepRef follows the path as far as it stays simple, so each step's predicates are
            // collected relative to the node set they filter. A step it cannot follow sets it to
            // null, and later predicates then get no context.
            var stepRef = Absolute ? TreeReference.RootRef() : contextRef;
            foreach (var s in Steps)
            {
                if (stepRef != null && s.Test == XPathNodeTest.Name && s.Axis == XPathAxis.Child)
                    stepRef = stepRef.ExtendRef(s.Name, TreeReference.IndexUnbound);
                else if (stepRef != null && s.Axis == XPathAxis.Parent)
                    stepRef = stepRef.GetParentRef();
                else if (!(s.Axis == XPathAxis.Self))
                    stepRef = null;
                foreach (var p in s.Predicates)
                    p.CollectReferences(stepRef, refs);
            }
        }

        internal override void CollectVariables(List<string> names)
        {
            Filter?.CollectVariables(names);
            foreach (var s in Steps)
                foreach (var p in s.Predicates)
                    p.CollectVariables(names);
        }

        public override string ToString()
        {
            // Steps on axes other than child and attribute print as the enum name plus "::", for
            // example "Parent::node()".
            var parts = Steps.Select(s => (s.Axis == XPathAxis.Attribute ? "@" : s.Axis == XPathAxis.Child ? string.Empty : s.Axis + "::") + (s.Test == XPathNodeTest.Name ? s.Name : s.Test == XPathNodeTest.Any ? "*" : "node()"));
            return (Absolute ? "/" : string.Empty) + string.Join("/", parts);
        }
    }

    /// <summary>
    /// A $variable, resolved in this order: variables set on the context, a node of the instance
    /// named so (the one in the context's repeat row first), built-in values, global values.
    /// </summary>
    internal class XPathVariableReference : XPathExpression
    {
        public readonly string Name;

        public XPathVariableReference(string name)
        {
            Name = name;
        }

        internal override object Eval(XPathContext c)
        {
            if (TryResolve(c, Name, out object value))
                return value;
            throw new XPathException("Unknown variable: $" + Name);
        }

        /// <summary>
        /// Lookup order: context variables, then an instance node with that data name found
        /// relative to ContextRef, then built-in values, then global values.
        /// </summary>
        internal static bool TryResolve(XPathContext c, string name, out object value)
        {
            if (c.Ec.TryGetVariable(name, out value))
            {
                // A null variable reads as ""; node-sets and other values are unpacked.
                value = XPathValues.Unpack(value is XPathNodeset ? value : value ?? string.Empty);
                return true;
            }
            var node = c.Instance?.FindByDataName(name, c.ContextRef);
            if (node != null)
            {
                value = XPathValues.NodeValue(node);
                return true;
            }
            if (c.Ec.TryGetBuiltIn(name, out string s) || c.Ec.TryGetGlobalValue(name, out s))
            {
                value = s ?? string.Empty;
                return true;
            }
            value = null;
            return false;
        }

        internal override void CollectVariables(List<string> names)
        {
            if (!names.Contains(Name))
                names.Add(Name);
        }
    }

    /// <summary>
    /// A primary expression with predicates. $name[N] reads column N of the row selected in list
    /// field name (its companion node or variable "namezzN").
    /// </summary>
    internal class XPathFilterExpr : XPathExpression
    {
        private readonly XPathExpression _expr;
        private readonly List<XPathExpression> _predicates;

        public XPathFilterExpr(XPathExpression expr, List<XPathExpression> predicates)
        {
            _expr = expr;
            _predicates = predicates;
        }

        internal override object Eval(XPathContext c)
        {
            // The shape $name[N] with a number literal is not a node filter: $x[2] reads the
            // variable "xzz2", whose suffix is formatted by XPathValues.FormatNumber.
            if (_expr is XPathVariableReference v && _predicates.Count == 1 && _predicates[0] is XPathNumericLiteral n)
                return new XPathVariableReference(v.Name + "zz" + XPathValues.FormatNumber(n.Value)).Eval(c);
            var value = _expr.Eval(c);
            if (!(value is XPathNodeset ns))
                throw new XPathException("Predicates can only filter node-sets");
            return new XPathNodeset(XPathPathExpr.ApplyPredicates(c, _predicates, ns.Nodes));
        }

        internal override void CollectReferences(TreeReference contextRef, List<TreeReference> refs)
        {
            _expr.CollectReferences(contextRef, refs);
            foreach (var p in _predicates)
                p.CollectReferences(null, refs);
        }

        internal override void CollectVariables(List<string> names)
        {
            // Mirrors the rewrite in Eval, so dependency tracking sees the "namezzN" variable
            // rather than name.
            if (_expr is XPathVariableReference v && _predicates.Count == 1 && _predicates[0] is XPathNumericLiteral n)
                names.Add(v.Name + "zz" + XPathValues.FormatNumber(n.Value));
            else
                _expr.CollectVariables(names);
            foreach (var p in _predicates)
                p.CollectVariables(names);
        }
    }
}

/*
 * Holds the root of the main instance tree and resolves TreeReference paths against it.
 * ResolveReference walks one node per step. ExpandReference fans out recursively at unbound steps
 * to list every concrete match, and GetElementForRef falls back to the template path when that
 * list is empty. The data-name lookups search depth-first, skipping template subtrees. When
 * several nodes share a name, they choose the node whose reference shares the longest prefix with
 * a context reference. Every reference lookup requires an absolute reference whose first step
 * names the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NRosa.Core.Model.Data;

namespace NRosa.Core.Model.Instance
{
    /// <summary>
    /// The main instance: its root node (e.g. &lt;data&gt;) and lookups by reference or by data name.
    /// </summary>
    public class FormInstance
    {
        private TreeElement _root;

        public FormInstance() { }

        public FormInstance(TreeElement root)
        {
            SetRoot(root);
        }

        public TreeElement GetRoot() => _root;

        public void SetRoot(TreeElement root)
        {
            // Clearing Parent makes the root the top of every upward walk, so GetRef paths and
            // relevance checks stop here.
            _root = root;
            if (root != null)
                root.Parent = null;
        }

        /// <summary>Node of an absolute reference, or null. An unbound step resolves only when a single instance exists.</summary>
        public TreeElement ResolveReference(TreeReference reference)
        {
            // Step 0 stands for the root itself, so its name must match; the walk then starts at
            // step 1.
            if (reference == null || !reference.IsAbsolute || reference.Size == 0 || _root == null || reference.GetName(0) != _root.Name)
                return null;
            var node = _root;
            for (int i = 1; i < reference.Size && node != null; i++)
            {
                string name = reference.GetName(i);
                int mult = reference.GetMultiplicity(i);
                // Attribute steps pass a null namespace, which matches an attribute of that name
                // in any namespace.
                if (mult == TreeReference.IndexAttribute)
                    node = node.GetAttribute(null, name);
                else if (mult == TreeReference.IndexUnbound)
                    node = node.GetChildMultiplicity(name) == 1 ? node.GetChild(name, 0) : null;
                else
                    node = node.GetChild(name, mult);
            }
            return node;
        }

        /// <summary>First node matching a possibly unbound reference; the template when no instance exists.</summary>
        public TreeElement GetElementForRef(TreeReference reference)
        {
            var first = ExpandReference(reference).FirstOrDefault();
            if (first != null)
                return ResolveReference(first);
            // With no instances, each unbound step becomes the template step, e.g.
            // /data/rows[unbound]/x resolves to /data/rows[template]/x.
            var r = reference?.Clone();
            for (int i = 0; r != null && i < r.Size; i++)
                if (r.GetMultiplicity(i) == TreeReference.IndexUnbound)
                    r.SetMultiplicity(i, TreeReference.IndexTemplate);
            return ResolveReference(r);
        }

        /// <summary>All concrete references (templates excluded) that an unbound reference matches, in document order.</summary>
        public List<TreeReference> ExpandReference(TreeReference reference)
        {
            var result = new List<TreeReference>();
            if (reference == null || !reference.IsAbsolute || reference.Size == 0 || _root == null || reference.GetName(0) != _root.Name)
                return result;
            Expand(reference, 1, _root, result);
            return result;
        }

        private static void Expand(TreeReference reference, int step, TreeElement node, List<TreeReference> result)
        {
            if (step == reference.Size)
            {
                // The node's own GetRef rebuilds the path upward, so each result carries concrete
                // multiplicities.
                result.Add(node.GetRef());
                return;
            }
            string name = reference.GetName(step);
            int mult = reference.GetMultiplicity(step);
            IEnumerable<TreeElement> next;
            if (mult == TreeReference.IndexAttribute)
                next = new[] { node.GetAttribute(null, name) };
            else if (mult == TreeReference.IndexUnbound)
                next = node.GetChildrenWithName(name);
            else
                next = new[] { node.GetChild(name, mult) };
            // A null node at a step (absent child or attribute) just ends that branch.
            foreach (var n in next)
                if (n != null)
                    Expand(reference, step + 1, n, result);
        }

        /// <summary>Nodes named dataName in document order, templates excluded.</summary>
        internal List<TreeElement> FindByDataName(string dataName)
        {
            var result = new List<TreeElement>();
            if (_root != null && dataName != null)
                Find(_root, dataName, result);
            return result;
        }

        private static void Find(TreeElement node, string dataName, List<TreeElement> result)
        {
            // Names here compare case-insensitively, unlike reference steps, which compare
            // exactly.
            if (string.Equals(node.Name, dataName, StringComparison.OrdinalIgnoreCase))
                result.Add(node);
            for (int i = 0; i < node.GetNumChildren(); i++)
            {
                var c = node.GetChildAt(i);
                // Skipping a template skips its whole subtree, so template placeholders never
                // count as answers.
                if (!c.IsTemplate)
                    Find(c, dataName, result);
            }
        }

        /// <summary>Of the nodes named dataName, the one sharing most steps with the context (same repeat row first).</summary>
        internal TreeElement FindByDataName(string dataName, TreeReference context)
        {
            var nodes = FindByDataName(dataName);
            if (nodes.Count < 2 || context == null)
                return nodes.FirstOrDefault();
            // OrderByDescending is stable, so ties keep document order. Example: with context
            // /data/rows[1]/a, candidate /data/rows[0]/x shares 1 step and /data/rows[1]/x shares
            // 2, so the row-1 node wins.
            return nodes.OrderByDescending(n => SharedSteps(n.GetRef(), context)).First();
        }

        private static int SharedSteps(TreeReference a, TreeReference b)
        {
            int i = 0;
            // A step counts only when both its name and its multiplicity match.
            while (i < a.Size && i < b.Size && a.GetName(i) == b.GetName(i) && a.GetMultiplicity(i) == b.GetMultiplicity(i))
                i++;
            return i;
        }

        public IAnswerData GetAnswerForDataName(string dataName, FormIndex relativeTo)
        {
            // A null relativeTo, or a beginning/end index (whose reference is null), gives no
            // context, so the first match in document order is used.
            return FindByDataName(dataName, relativeTo?.GetReference())?.GetValue();
        }

        public TreeElement GetElementForDataName(string dataName) => FindByDataName(dataName).FirstOrDefault();

        /// <summary>Reference of the first node named so, unbound at repeat steps; null if absent.</summary>
        public TreeReference GetRefForDataName(string dataName)
        {
            var node = GetElementForDataName(dataName);
            if (node == null)
                return null;
            var r = node.GetRef();
            // i tracks the step for e while walking up. For example, /data/rows[2]/x with a
            // repeatable rows becomes /data/rows[unbound]/x.
            int i = r.Size - 1;
            for (var e = node; e != null; e = e.Parent, i--)
                if (e.Repeatable)
                    r.SetMultiplicity(i, TreeReference.IndexUnbound);
            return r;
        }
    }
}

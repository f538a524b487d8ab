/*
 * Keeps a path into the instance tree as parallel lists of step names and multiplicities, plus a
 * RefLevel. ExtendRef, GetParentRef, Anchor, Contextualize and GenericRef work on a Clone and
 * leave the receiver unchanged. Add, SetMultiplicity and the RefLevel setter change the reference
 * in place. IsParentOf and Contextualize treat IndexUnbound as matching any instance. Equals and
 * GetHashCode need exact multiplicities, which matters because the parser keys Binds,
 * QuestionsByRef and its repeat set by these references.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NRosa.Core.Model.Instance
{
    /// <summary>
    /// A path into the instance tree: a list of steps (name and multiplicity), absolute or
    /// relative. RefLevel is RefAbsolute, or the number of ".." steps before the names.
    /// </summary>
    public class TreeReference
    {
        /// <summary>
        /// Multiplicity meaning "any instance". GenericRef puts it on every non-attribute step,
        /// IsParentOf treats it as a wildcard, and Contextualize replaces it with the context's
        /// position.
        /// </summary>
        public const int IndexUnbound = -1;
        public const int IndexTemplate = -2;
        /// <summary>
        /// Marks an attribute step: ToString prefixes the name with @, and GenericRef leaves the
        /// step as it is.
        /// </summary>
        public const int IndexAttribute = -4;
        /// <summary>
        /// A RefLevel value, not a multiplicity, although it equals IndexUnbound.
        /// </summary>
        public const int RefAbsolute = -1;

        /// <summary>
        /// Parallel to _multiplicities. Add, Clone and GetParentRef change both together, so index
        /// i names the same step in each.
        /// </summary>
        private readonly List<string> _names = new List<string>();
        private readonly List<int> _multiplicities = new List<int>();

        /// <summary>
        /// Defaults to absolute, so a new reference with no steps is the root, which RootRef relies
        /// on.
        /// </summary>
        public int RefLevel { get; set; } = RefAbsolute;

        public static TreeReference RootRef() => new TreeReference();

        public static TreeReference SelfRef() => new TreeReference { RefLevel = 0 };

        public int Size => _names.Count;

        public bool IsAbsolute => RefLevel == RefAbsolute;

        public string GetName(int index) => _names[index];

        public int GetMultiplicity(int index) => _multiplicities[index];

        public void SetMultiplicity(int index, int multiplicity) => _multiplicities[index] = multiplicity;

        public void Add(string name, int multiplicity)
        {
            _names.Add(name);
            _multiplicities.Add(multiplicity);
        }

        public string GetNameLast() => _names.Count == 0 ? null : _names[_names.Count - 1];

        /// <summary>
        /// Copies both lists, so a later Add or SetMultiplicity on the copy leaves this reference
        /// as it was.
        /// </summary>
        public TreeReference Clone()
        {
            var r = new TreeReference { RefLevel = RefLevel };
            r._names.AddRange(_names);
            r._multiplicities.AddRange(_multiplicities);
            return r;
        }

        public TreeReference ExtendRef(string name, int multiplicity)
        {
            var r = Clone();
            r.Add(name, multiplicity);
            return r;
        }

        /// <summary>Reference without the last step (for a relative reference without steps, one more "..").</summary>
        public TreeReference GetParentRef()
        {
            // /data/q gives /data. ../x (RefLevel 1) gives .., and .. gives ../... The absolute
            // root has no parent, so it yields null.
            var r = Clone();
            if (r.Size > 0)
            {
                r._names.RemoveAt(r.Size - 1);
                r._multiplicities.RemoveAt(r._multiplicities.Count - 1);
            }
            else if (!IsAbsolute)
                r.RefLevel++;
            else
                return null;
            return r;
        }

        /// <summary>Makes a relative reference absolute against an absolute context; null if it climbs above the root.</summary>
        public TreeReference Anchor(TreeReference context)
        {
            if (IsAbsolute)
                return Clone();
            // A RefLevel above context.Size would climb past the root, so the result is null; a
            // null or relative context cannot anchor anything.
            if (context == null || !context.IsAbsolute || RefLevel > context.Size)
                return null;
            var r = new TreeReference();
            // Keeps the context's first Size - RefLevel steps with their multiplicities, then
            // appends this reference's steps: ../x against /data/grp/q keeps /data/grp and gives
            // /data/grp/x.
            for (int i = 0; i < context.Size - RefLevel; i++)
                r.Add(context._names[i], context._multiplicities[i]);
            for (int i = 0; i < Size; i++)
                r.Add(_names[i], _multiplicities[i]);
            return r;
        }

        /// <summary>Anchors the reference and takes the unbound multiplicities from the steps it shares with the context.</summary>
        public TreeReference Contextualize(TreeReference context)
        {
            var r = Anchor(context);
            if (r == null || context == null)
                return r;
            // Walks the leading names the two share, stops at the first difference and fills only
            // unbound steps. For example, /data/rep/q (all unbound) against /data[0]/rep[2]/x
            // gives multiplicities 0, 2, unbound, printed as /data/rep[3]/q. Steps that already
            // hold a position keep it.
            for (int i = 0; i < r.Size && i < context.Size; i++)
            {
                if (r._names[i] != context._names[i])
                    break;
                if (r._multiplicities[i] == IndexUnbound)
                    r._multiplicities[i] = context._multiplicities[i];
            }
            return r;
        }

        /// <summary>The same path with every multiplicity unbound (attributes kept).</summary>
        public TreeReference GenericRef()
        {
            // /data[0]/rep[2]/@id becomes /data/rep/@id, with the attribute step still marked.
            var r = Clone();
            for (int i = 0; i < r.Size; i++)
                if (r._multiplicities[i] != IndexAttribute)
                    r._multiplicities[i] = IndexUnbound;
            return r;
        }

        /// <summary>True when this reference is a prefix of child (a proper one if properParent), unbound steps matching any multiplicity.</summary>
        public bool IsParentOf(TreeReference child, bool properParent)
        {
            // References with different RefLevels are never related; properParent rejects
            // references of equal length.
            if (child == null || RefLevel != child.RefLevel || Size > child.Size || (properParent && Size == child.Size))
                return false;
            for (int i = 0; i < Size; i++)
            {
                if (_names[i] != child._names[i])
                    return false;
                // /data/rep (unbound) is a parent of /data/rep[2]/q, but /data/rep[1] is not.
                int a = _multiplicities[i], b = child._multiplicities[i];
                if (a != b && a != IndexUnbound && b != IndexUnbound)
                    return false;
            }
            return true;
        }

        public bool EqualNames(TreeReference other)
        {
            if (other == null || RefLevel != other.RefLevel || Size != other.Size)
                return false;
            for (int i = 0; i < Size; i++)
                if (_names[i] != other._names[i])
                    return false;
            return true;
        }

        public bool IsAmbiguous()
        {
            return _multiplicities.Contains(IndexUnbound);
        }

        public override bool Equals(object obj)
        {
            var other = obj as TreeReference;
            // A non-TreeReference becomes null through the cast, and EqualNames then returns
            // false.
            if (!EqualNames(other))
                return false;
            // Each step must match exactly; unlike in IsParentOf, an unbound step equals only
            // another unbound step.
            for (int i = 0; i < Size; i++)
                if (_multiplicities[i] != other._multiplicities[i])
                    return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Combines the same RefLevel, names and multiplicities that Equals compares, so equal
            // references hash alike.
            int hash = RefLevel;
            for (int i = 0; i < Size; i++)
                hash = hash * 31 + _names[i].GetHashCode() * 17 + _multiplicities[i];
            return hash;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // The prefix is "/" when absolute, "." only for a self reference without steps,
            // nothing for level 0 with steps, and otherwise one ".." per level joined by "/".
            if (IsAbsolute)
                sb.Append('/');
            else if (RefLevel == 0)
                sb.Append(Size == 0 ? "." : string.Empty);
            else
                for (int i = 0; i < RefLevel; i++)
                    sb.Append(i == 0 ? ".." : "/..");
            for (int i = 0; i < Size; i++)
            {
                // RefLevel 2 with step a at multiplicity 1 prints ../../a[2], because a relative
                // path with ".." also needs a separator before its first step.
                if (i > 0 || (!IsAbsolute && RefLevel > 0))
                    sb.Append('/');
                int m = _multiplicities[i];
                sb.Append(m == IndexAttribute ? "@" : string.Empty).Append(_names[i]);
                if (m == IndexTemplate)
                    sb.Append("[@template]");
                else if (m > 0)
                    sb.Append('[').Append(m + 1).Append(']');
            }
            return sb.ToString();
        }
    }
}

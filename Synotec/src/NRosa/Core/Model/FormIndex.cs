using System;
using System.Linq;
using NRosa.Core.Model.Instance;

namespace NRosa.Core.Model
{
    /// <summary>
    /// A position in the form definition: the child number at each level, the repeat instance
    /// number at each level (-1 where the element does not repeat) and the instance reference.
    /// Immutable; equal when both paths are equal.
    /// </summary>
    public class FormIndex
    {
        private const int Normal = 0, Beginning = 1, End = 2;

        private readonly int _kind;
        private readonly int[] _local;
        private readonly int[] _instance;
        private readonly TreeReference _reference;

        private FormIndex(int kind)
        {
            _kind = kind;
            _local = new int[0];
            _instance = new int[0];
        }

        internal FormIndex(int[] local, int[] instance, TreeReference reference)
        {
            _kind = Normal;
            _local = local;
            _instance = instance;
            _reference = reference;
        }

        public static FormIndex CreateBeginningOfFormIndex() => new FormIndex(Beginning);

        public static FormIndex CreateEndOfFormIndex() => new FormIndex(End);

        public bool IsBeginningOfFormIndex() => _kind == Beginning;

        public bool IsEndOfFormIndex() => _kind == End;

        internal bool IsInForm => _kind == Normal;

        /// <summary>Instance reference of the element, with repeat multiplicities; null at the ends.</summary>
        public TreeReference GetReference() => _reference?.Clone();

        public int GetDepth() => _local.Length;

        internal int LocalAt(int level) => _local[level];

        internal int InstanceAt(int level) => _instance[level];

        internal int[] Local => (int[])_local.Clone();

        internal int[] Instances => (int[])_instance.Clone();

        /// <summary>True when this index lies inside (or is) the element at ancestor.</summary>
        internal bool IsDescendantOf(FormIndex ancestor, bool orSelf)
        {
            if (!IsInForm || !ancestor.IsInForm || ancestor._local.Length > _local.Length || (!orSelf && ancestor._local.Length == _local.Length))
                return false;
            for (int i = 0; i < ancestor._local.Length; i++)
                if (_local[i] != ancestor._local[i] || _instance[i] != ancestor._instance[i])
                    return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is FormIndex other && other._kind == _kind && _local.SequenceEqual(other._local) && _instance.SequenceEqual(other._instance);
        }

        public override int GetHashCode()
        {
            int hash = _kind;
            for (int i = 0; i < _local.Length; i++)
                hash = hash * 31 + _local[i] * 7 + _instance[i];
            return hash;
        }

        public override string ToString()
        {
            if (_kind != Normal)
                return _kind == Beginning ? "BEGINNING" : "END";
            return string.Join(", ", _local.Select((l, i) => _instance[i] < 0 ? l.ToString() : l + "_" + _instance[i]));
        }
    }
}

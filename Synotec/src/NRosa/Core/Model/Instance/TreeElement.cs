/*
 * A node of the instance tree. It holds a typed value, attribute nodes (multiplicity
 * IndexAttribute), ordered children and its own relevant, enabled and required flags. Effective
 * relevance and enabled state are computed by walking up the parents. Setters notify registered
 * listeners, and an inherited change cascades down to descendants whose own flag does not mask it.
 * DeepCopy clones a subtree without listeners. Populate merges a restored tree into a
 * template-shaped one, recreating repeat instances from templates and casting raw values through
 * CastValue to the node's DataType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Data.Helper;

namespace NRosa.Core.Model.Instance
{
    /// <summary>
    /// A node of the form instance: a typed value, attributes, children (repeat instances and
    /// their template among them) and the evaluated relevant/readonly/required state.
    /// A repeat's template is a child with Multiplicity TreeReference.IndexTemplate.
    /// </summary>
    public class TreeElement
    {
        /// <summary>
        /// AddChild keeps same-named siblings contiguous; a repeat's template sits among its
        /// instances.
        /// </summary>
        private readonly List<TreeElement> _children = new List<TreeElement>();
        private readonly List<TreeElement> _attributes = new List<TreeElement>();
        /// <summary>
        /// Listeners belong to this node only; DeepCopy does not carry them over.
        /// </summary>
        private readonly List<IFormElementStateListener> _observers = new List<IFormElementStateListener>();
        private IAnswerData _value;
        /// <summary>
        /// Both flags start true, so a fresh node is relevant and editable until set otherwise.
        /// </summary>
        private bool _relevant = true;
        private bool _enabled = true;
        private bool _required;

        public TreeElement() : this(null, 0) { }

        public TreeElement(string name, int multiplicity = 0)
        {
            Name = name;
            Multiplicity = multiplicity;
        }

        public string Name { get; set; }

        /// <summary>Namespace URI of the node (null for none).</summary>
        public string Namespace { get; set; }

        /// <summary>0-based instance number among same-named siblings, or IndexTemplate / IndexAttribute.</summary>
        public int Multiplicity { get; set; }

        /// <summary>Constants.DATATYPE_* of the bind.</summary>
        public int DataType { get; set; }

        public bool Repeatable { get; set; }

        [IgnoreDataMember]
        public TreeElement Parent { get; set; }

        public bool AlwaysInvisible { get; set; }

        public bool IsTemplate => Multiplicity == TreeReference.IndexTemplate;

        public bool IsAttribute => Multiplicity == TreeReference.IndexAttribute;

        public bool IsLeaf => _children.Count == 0;

        public string DisplayValue => _value?.GetDisplayText();

        public IAnswerData GetValue() => _value;

        /// <summary>Sets the value; observers hear Data when it changed. Returns whether it changed.</summary>
        public bool SetValue(IAnswerData value)
        {
            // Equal writes return false and raise no Data alert.
            if (SameValue(_value, value))
                return false;
            _value = value;
            AlertStateObservers(FormElementStateChange.Data);
            return true;
        }

        private static bool SameValue(IAnswerData a, IAnswerData b)
        {
            if (a == null || b == null)
                return a == b;
            // Values count as equal only when they have the same concrete type and the same uncast
            // value read as a string.
            return a.GetType() == b.GetType() && a.Uncast().Value as string == b.Uncast().Value as string;
        }

        public TreeReference GetRef()
        {
            var steps = new List<TreeElement>();
            // Insert(0) collects nodes from the root down. For example, x under rows[1] under data
            // yields the steps data[0], rows[1], x[0].
            for (var e = this; e != null; e = e.Parent)
                steps.Insert(0, e);
            var r = TreeReference.RootRef();
            foreach (var e in steps)
                r.Add(e.Name, e.Multiplicity);
            return r;
        }

        #region state

        /// <summary>Relevant including ancestors.</summary>
        public bool IsRelevant() => _relevant && (Parent?.IsRelevant() ?? true);

        public bool IsSelfRelevant() => _relevant;

        public void SetRelevant(bool relevant)
        {
            if (_relevant == relevant)
                return;
            // Listeners hear only a change in effective relevance: toggling this flag under an
            // irrelevant parent sends no alert.
            bool before = IsRelevant();
            _relevant = relevant;
            if (before != IsRelevant())
                AlertTree(FormElementStateChange.Relevant, e => e._relevant);
        }

        /// <summary>Not read-only, including ancestors.</summary>
        public bool IsEnabled() => _enabled && (Parent?.IsEnabled() ?? true);

        public void SetEnabled(bool enabled)
        {
            if (_enabled == enabled)
                return;
            bool before = IsEnabled();
            _enabled = enabled;
            // Same cascade rule as relevance: only a flip of effective enabled state alerts, and
            // only through children that are enabled themselves.
            if (before != IsEnabled())
                AlertTree(FormElementStateChange.Enabled, e => e._enabled);
        }

        public bool IsRequired() => _required;

        public void SetRequired(bool required)
        {
            if (_required == required)
                return;
            _required = required;
            // Required is not inherited, so only this node's listeners are told.
            AlertStateObservers(FormElementStateChange.Required);
        }

        private void AlertTree(FormElementStateChange change, Func<TreeElement, bool> own)
        {
            AlertStateObservers(change);
            foreach (var c in _children)
                if (own(c))
                    c.AlertTree(change, own);
        }

        public void RegisterStateObserver(IFormElementStateListener observer)
        {
            // Registering the same listener twice has no effect.
            if (!_observers.Contains(observer))
                _observers.Add(observer);
        }

        public void UnregisterStateObserver(IFormElementStateListener observer)
        {
            _observers.Remove(observer);
        }

        public void AlertStateObservers(FormElementStateChange change)
        {
            // The snapshot lets a listener register or unregister during the callback without
            // breaking the loop.
            foreach (var o in _observers.ToArray())
                o.FormElementStateChanged(this, change);
        }

        #endregion

        #region children

        public int GetNumChildren() => _children.Count;

        public TreeElement GetChildAt(int index) => _children[index];

        public TreeElement GetChild(string name, int multiplicity)
        {
            // Passing IndexTemplate returns the repeat's template; a missing name or number gives
            // null.
            return _children.FirstOrDefault(c => c.Name == name && c.Multiplicity == multiplicity);
        }

        /// <summary>All instances named so, the template excluded.</summary>
        public List<TreeElement> GetChildrenWithName(string name)
        {
            return _children.Where(c => c.Name == name && !c.IsTemplate).ToList();
        }

        /// <summary>
        /// Counts only real instances; ResolveReference relies on this to decide whether an unbound
        /// step is unambiguous.
        /// </summary>
        public int GetChildMultiplicity(string name) => _children.Count(c => c.Name == name && !c.IsTemplate);

        /// <summary>Adds after the last sibling of the same name (or at the end), and sets its parent.</summary>
        public void AddChild(TreeElement child)
        {
            int i = _children.FindLastIndex(c => c.Name == child.Name);
            // For children [a, rows[0], rows[1], b], a new rows goes between rows[1] and b. The
            // caller sets Multiplicity, and AddChild does not renumber.
            _children.Insert(i < 0 ? _children.Count : i + 1, child);
            child.Parent = this;
        }

        /// <summary>Removes a child; later repeat instances of the same name are renumbered.</summary>
        public void RemoveChild(TreeElement child)
        {
            if (!_children.Remove(child))
                return;
            child.Parent = null;
            // Only numbered instances trigger renumbering. Removing rows[1] of rows[0..3] turns
            // rows[2] and rows[3] into rows[1] and rows[2].
            if (child.Multiplicity >= 0)
                foreach (var c in _children)
                    if (c.Name == child.Name && c.Multiplicity > child.Multiplicity)
                        c.Multiplicity--;
        }

        #endregion

        #region attributes

        /// <summary>
        /// Returns the internal list itself, so callers' changes affect this node.
        /// </summary>
        public List<TreeElement> GetAttributes() => _attributes;

        public TreeElement GetAttribute(string namespaceUri, string name)
        {
            // A null namespaceUri matches any namespace; the first match wins.
            return _attributes.FirstOrDefault(a => a.Name == name && (namespaceUri == null || a.Namespace == namespaceUri));
        }

        public string GetAttributeValue(string namespaceUri, string name)
        {
            // Null when the attribute is missing, has no value, or its value is not a string.
            return GetAttribute(namespaceUri, name)?.GetValue()?.Value as string;
        }

        /// <summary>Creates or updates an attribute; a null value removes it.</summary>
        public void SetAttribute(string namespaceUri, string name, string value)
        {
            var attr = GetAttribute(namespaceUri, name);
            if (value == null)
            {
                // Removing an attribute that does not exist is a no-op.
                _attributes.Remove(attr);
                return;
            }
            if (attr == null)
            {
                attr = new TreeElement(name, TreeReference.IndexAttribute) { Namespace = namespaceUri, Parent = this };
                _attributes.Add(attr);
            }
            // The field is set directly, bypassing SetValue, so attribute changes raise no alerts.
            attr._value = new StringData(value);
        }

        #endregion

        /// <summary>Copy of this subtree without observers; repeat templates only if includeTemplates.</summary>
        public TreeElement DeepCopy(bool includeTemplates)
        {
            // Fields are assigned directly, so the copy raises no alerts and starts with no
            // listeners.
            var copy = new TreeElement(Name, Multiplicity)
            {
                Namespace = Namespace,
                DataType = DataType,
                Repeatable = Repeatable,
                AlwaysInvisible = AlwaysInvisible,
                _value = _value?.Clone(),
                _relevant = _relevant,
                _enabled = _enabled,
                _required = _required,
            };
            foreach (var a in _attributes)
                copy._attributes.Add(new TreeElement(a.Name, a.Multiplicity) { Namespace = a.Namespace, Parent = copy, _value = a._value?.Clone() });
            foreach (var c in _children)
                if (includeTemplates || !c.IsTemplate)
                {
                    var cc = c.DeepCopy(includeTemplates);
                    cc.Parent = copy;
                    copy._children.Add(cc);
                }
            return copy;
        }

        /// <summary>
        /// Fills this (template-shaped) tree from a restored one: values are cast to this tree's
        /// types, repeat instances are recreated from their templates, attributes are copied.
        /// Nodes unknown here are ignored; nodes missing in incoming keep their defaults.
        /// </summary>
        public void Populate(TreeElement incoming, FormDef f)
        {
            // Incoming attributes overwrite or add by name and namespace; attributes absent from
            // incoming stay as they are.
            foreach (var a in incoming._attributes)
                SetAttribute(a.Namespace, a.Name, a._value?.Uncast().Value as string);
            if (IsLeaf)
            {
                // A leaf takes the incoming value only when the incoming node is also a leaf;
                // otherwise its default remains.
                if (incoming.IsLeaf)
                    _value = CastValue(incoming._value, f);
                return;
            }
            // The name list is materialized because the loop body removes and adds children.
            foreach (var name in _children.Select(c => c.Name).Distinct().ToList())
            {
                var template = GetChild(name, TreeReference.IndexTemplate);
                if (template == null)
                {
                    // A non-repeating child is matched with instance 0 on both sides; one missing
                    // from incoming keeps its defaults.
                    var child = GetChild(name, 0);
                    var inc = incoming.GetChild(name, 0);
                    if (inc != null)
                        child.Populate(inc, f);
                    continue;
                }
                // Existing instances are dropped but the template is kept; then one instance is
                // rebuilt per incoming instance.
                foreach (var old in GetChildrenWithName(name))
                    _children.Remove(old);
                foreach (var inc in incoming.GetChildrenWithName(name))
                {
                    var instance = template.DeepCopy(false);
                    // Keeping the incoming number preserves the restored references, e.g. rows[0]
                    // and rows[1] stay at those positions.
                    instance.Multiplicity = inc.Multiplicity;
                    // Attaching before Populate gives the instance its Parent, so GetRef inside
                    // CastValue sees the full path.
                    AddChild(instance);
                    instance.Populate(inc, f);
                }
            }
        }

        private IAnswerData CastValue(IAnswerData incoming, FormDef f)
        {
            // Values that are already typed are cloned; a null incoming value stays null.
            if (!(incoming is UncastData raw))
                return incoming?.Clone();
            // An empty raw string means no answer.
            if (string.IsNullOrEmpty(raw.Value as string))
                return null;
            IAnswerData prototype;
            // DataType picks the parser: INT and LONG both use IntegerData, and unlisted types
            // fall back to StringData.
            switch (DataType)
            {
                case Constants.DATATYPE_INT:
                case Constants.DATATYPE_LONG: prototype = new IntegerData(); break;
                case Constants.DATATYPE_DECIMAL: prototype = new DecimalData(); break;
                case Constants.DATATYPE_DATE: prototype = new DateData(); break;
                case Constants.DATATYPE_TIME: prototype = new TimeData(); break;
                case Constants.DATATYPE_DATETIME: prototype = new DateTimeData(); break;
                case Constants.DATATYPE_CHOICE: prototype = new SelectOneData(); break;
                case Constants.DATATYPE_CHOICE_LIST: prototype = new SelectMultiData(); break;
                case Constants.DATATYPE_GEOPOINT: prototype = new GeoPointData(); break;
                default: prototype = new StringData(); break;
            }
            IAnswerData value;
            try
            {
                // Only FormatException is caught; any other exception from Cast propagates out of
                // Populate.
                value = prototype.Cast(raw);
            }
            catch (FormatException)
            {
                // an older version of the form may have held another type here
                return new StringData(raw.Value as string);
            }
            if (f != null && (value is SelectOneData || value is SelectMultiData))
            {
                // The question is found by this node's reference. Each selection gets the choice
                // whose value matches, and selections with no match stay unattached.
                var choices = FormDef.FindQuestionByRef(GetRef(), f)?.Choices;
                if (choices != null)
                {
                    // A select-one value is a single Selection, wrapped here so both kinds share
                    // one loop.
                    var selections = value.Value as List<Selection> ?? new List<Selection> { value.Value as Selection };
                    foreach (var s in selections)
                    {
                        var choice = choices.FirstOrDefault(c => c.Value() == s.GetValue());
                        if (choice != null)
                            s.AttachChoice(choice);
                    }
                }
            }
            return value;
        }

        public string Dump()
        {
            var sb = new StringBuilder();
            Dump(sb, 0);
            return sb.ToString();
        }

        private void Dump(StringBuilder sb, int depth)
        {
            // Each line is indented two spaces per level; multiplicity 0 is omitted. Example: "
            // rows[1] @id="3" = abc".
            sb.Append(' ', depth * 2).Append(Name);
            if (Multiplicity != 0)
                sb.Append('[').Append(Multiplicity).Append(']');
            foreach (var a in _attributes)
                sb.Append(" @").Append(a.Name).Append("=\"").Append(a.GetValue()?.Value).Append('"');
            if (_value != null)
                sb.Append(" = ").Append(_value.Uncast().Value);
            sb.AppendLine();
            foreach (var c in _children)
                c.Dump(sb, depth + 1);
        }
    }
}

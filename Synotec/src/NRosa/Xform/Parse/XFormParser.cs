/*
 * Parse loads the layout, finds the head, the model, the first element inside the first instance,
 * and the body, then works in a fixed order. It fills the Localizer from translations, fills
 * FormDef.Binds and triggerables from binds, builds the element tree from the body, adds a section
 * question for each plain group, turns select binds into choice types, builds the instance tree,
 * and attaches data sources. BuildNode depends on the earlier steps: it needs _repeats from the
 * body pass and the bind types set before it. Every stored reference is generic (all steps
 * unbound), so the Binds, QuestionsByRef and _repeats lookups match by names. RestoreDataModel is
 * static and separate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Xform.Util;
using NRosa.Xpath;
using ServiceStack.Text;
using Synotec.Common;

namespace NRosa.Xform.Parse
{
    /// <summary>
    /// Reads an XForm layout into a FormDef: the main instance (root &lt;data&gt;, node attributes
    /// such as slistid kept), binds, itext, and the body controls with all their attributes;
    /// attaches data sources by the instance nodes' slistid. Also reads saved instance XML.
    /// </summary>
    public class XFormParser
    {
        /// <summary>
        /// Name of the namespace the model, its binds and translations, and the body controls and
        /// their labels are looked up in.
        /// </summary>
        internal const string XFormsNs = "http://www.w3.org/2002/xforms";
        /// <summary>
        /// Name of the namespace used for the root's head, title and body elements.
        /// </summary>
        internal const string XhtmlNs = "http://www.w3.org/1999/xhtml";
        /// <summary>
        /// Name of the namespace that holds the constraintMsg, preload and template attributes.
        /// </summary>
        internal const string JavaRosaNs = "http://openrosa.org/javarosa";

        /// <summary>
        /// Keyed by slistid; AttachDataSource tries an exact key first, then a case-insensitive
        /// match.
        /// </summary>
        private readonly Dictionary<string, IDataSource> _dataSources;
        /// <summary>
        /// One FormulaDataSource per id, shared by every question whose node carries that slistid.
        /// Parse does not clear it, nor _repeats.
        /// </summary>
        private readonly Dictionary<Guid, FormulaDataSource> _formulaSources = new Dictionary<Guid, FormulaDataSource>();
        /// <summary>
        /// Generic nodeset references of repeats, filled while the body is parsed and read by
        /// BuildNode.
        /// </summary>
        private readonly HashSet<TreeReference> _repeats = new HashSet<TreeReference>();
        private FormDef _form;
        private XElement _instanceRoot;

        internal XFormParser(Dictionary<string, IDataSource> dataSources)
        {
            _dataSources = dataSources ?? new Dictionary<string, IDataSource>();
        }

        internal FormDef Parse(Stream layout)
        {
            XDocument doc;
            try
            {
                // StreamReader reads with its default UTF-8 encoding, honouring a byte order mark.
                doc = XDocument.Load(new StreamReader(layout));
            }
            catch (XmlException e)
            {
                // Only XML syntax errors are turned into XFormParseException; other exceptions
                // pass through.
                throw new XFormParseException("The form layout is not valid XML: " + e.Message);
            }
            _form = new FormDef();
            var head = doc.Root?.Element(XName.Get("head", XhtmlNs));
            var model = head?.Element(XName.Get("model", XFormsNs));
            _instanceRoot = model?.Elements(XName.Get("instance", XFormsNs)).FirstOrDefault()?.Elements().FirstOrDefault();
            var body = doc.Root?.Element(XName.Get("body", XhtmlNs));
            // A missing head leaves the model and instance null, so it ends here too. That also
            // makes head non-null on the next line.
            if (_instanceRoot == null || body == null)
                throw new XFormParseException("The form layout has no instance or no body");
            _form.LabelInnerText = head.Element(XName.Get("title", XhtmlNs))?.Value;
            _form.Attributes = Attributes(body);

            // Translations are found anywhere under the model; binds only as its direct children.
            foreach (var translation in model.Descendants(XName.Get("translation", XFormsNs)))
                ParseTranslation(translation);
            foreach (var bind in model.Elements(XName.Get("bind", XFormsNs)))
                ParseBind(bind);
            ParseChildren(body, _form, null);
            // The section question copies the group's settings and shares its Attributes
            // dictionary, so a later change to one shows in the other. Group links the question
            // back to its group.
            foreach (var group in FormDef.Descendants(_form).OfType<GroupDef>().Where(g => !g.Repeat && !FormDef.IsPageElement(g)))
                group.SectionQuestion = new QuestionDef
                {
                    ControlType = Constants.CONTROL_GROUP,
                    AppearanceAttr = group.GetAttributeValue("appearance"),
                    Attributes = group.Attributes,
                    Bind = group.Bind,
                    TextID = group.TextID,
                    LabelInnerText = group.LabelInnerText,
                    HintTextID = group.HintTextID,
                    HintInnerText = group.HintInnerText,
                    Parent = group.Parent,
                    Group = group,
                };

            foreach (var q in _form.QuestionsByRef.Values.Where(q => q.ControlType == Constants.CONTROL_SELECT_ONE || q.ControlType == Constants.CONTROL_SELECT_MULTI))
            {
                // A select with no bind gets a text bind here, so the next step can give it a
                // choice type.
                if (!_form.Binds.TryGetValue(q.Bind.TreeRef, out var bind))
                    _form.Binds[q.Bind.TreeRef] = bind = new FormDef.BindInfo { Ref = q.Bind.TreeRef, DataType = Constants.DATATYPE_TEXT };
                // Only text binds change: a select1 with type "string" becomes DATATYPE_CHOICE,
                // while a select with type "int" stays an integer.
                if (bind.DataType == Constants.DATATYPE_TEXT)
                    bind.DataType = q.ControlType == Constants.CONTROL_SELECT_ONE ? Constants.DATATYPE_CHOICE : Constants.DATATYPE_CHOICE_LIST;
            }
            // Starts from RootRef, so the root's generic reference is /data when the instance
            // element is <data>.
            var root = BuildNode(_instanceRoot, TreeReference.RootRef(), 0);
            _form.SetInstance(new FormInstance(root));
            // Runs after SetInstance.
            foreach (var q in FormDef.Descendants(_form).OfType<QuestionDef>())
                AttachDataSource(q);
            return _form;
        }

        #region itext

        private void ParseTranslation(XElement translation)
        {
            var lang = (string)translation.Attribute("lang");
            // A translation without lang is skipped.
            if (lang == null)
                return;
            var localizer = _form.GetLocalizer();
            var isDefault = (string)translation.Attribute("default");
            // The first translation whose default begins with "true" in any case wins, so "true()"
            // counts.
            if (localizer.DefaultLocale == null && isDefault != null && isDefault.StartsWith("true", StringComparison.OrdinalIgnoreCase))
                localizer.DefaultLocale = lang;
            foreach (var text in translation.Elements(XName.Get("text", XFormsNs)))
            {
                var id = (string)text.Attribute("id");
                foreach (var value in text.Elements(XName.Get("value", XFormsNs)))
                {
                    var form = (string)value.Attribute("form");
                    // The key is the id alone for a plain value, or "id;form" otherwise: id name
                    // with form image gives "name;image". A later value with the same key
                    // overwrites it.
                    localizer.SetText(lang, string.IsNullOrEmpty(form) ? id : id + ";" + form, InnerText(value));
                }
            }
            // After each translation, a form with no current language takes the default (the
            // declared one, else the first language seen). The declared default then takes over
            // even when it appears after other translations.
            if (localizer.GetLocale() == null)
                localizer.SetLocale(localizer.GetDefaultLocale());
            if (localizer.DefaultLocale == lang)
                localizer.SetLocale(lang);
        }

        /// <summary>Text of a label or value, each &lt;output value="x"/&gt; written as the {{(x)}} placeholder.</summary>
        private static string InnerText(XElement e)
        {
            var sb = new StringBuilder();
            foreach (var node in e.Nodes())
            {
                // "Hi <output value="/data/n"/>!" gives "Hi {{(/data/n)}}!". value is preferred
                // over ref, and any other child element is dropped, text included.
                if (node is XText t)
                    sb.Append(t.Value);
                else if (node is XElement o && o.Name.LocalName == "output")
                    sb.Append("{{(").Append((string)o.Attribute("value") ?? (string)o.Attribute("ref")).Append(")}}");
            }
            return sb.ToString();
        }

        #endregion

        #region binds

        private static TreeReference Reference(string path, TreeReference context)
        {
            TreeReference r;
            try
            {
                r = new XPathReference(path).TreeRef;
            }
            catch (Exception e) when (e is XPathException || e is NRosa.Xpath.Parser.XPathSyntaxException)
            {
                throw new XFormParseException("Invalid reference '" + path + "': " + e.Message);
            }
            // Relative paths are anchored to context; binds pass no context, so a relative nodeset
            // there throws below. "../age" against /data/grp keeps /data and gives /data/age.
            if (!r.IsAbsolute)
                r = context == null ? null : r.Anchor(context);
            if (r == null)
                throw new XFormParseException("Reference '" + path + "' cannot be resolved");
            // Made generic, so any [n] positions in the path are discarded and lookups match by
            // names.
            return r.GenericRef();
        }

        private XPathConditional ParseExpression(XElement bind, string attribute, string value)
        {
            try
            {
                return new XPathConditional(value);
            }
            catch (Exception e) when (e is XPathException || e is NRosa.Xpath.Parser.XPathSyntaxException)
            {
                // The message names the attribute and the bind's nodeset, to locate the bad
                // expression.
                throw new XFormParseException("Invalid " + attribute + " of " + (string)bind.Attribute("nodeset") + ": " + value + " (" + e.Message + ")");
            }
        }

        private void ParseBind(XElement bind)
        {
            // A bind with neither nodeset nor ref is ignored.
            var nodeset = (string)bind.Attribute("nodeset") ?? (string)bind.Attribute("ref");
            if (nodeset == null)
                return;
            var r = Reference(nodeset, null);
            var info = new FormDef.BindInfo
            {
                Ref = r,
                DataType = DataTypeOf((string)bind.Attribute("type")),
                ConstraintMsg = (string)bind.Attribute(XName.Get("constraintMsg", JavaRosaNs)),
                Preload = (string)bind.Attribute(XName.Get("preload", JavaRosaNs)),
                PreloadParams = (string)bind.Attribute(XName.Get("preloadParams", JavaRosaNs)),
            };
            // A second bind on the same reference replaces this BindInfo, but triggerables already
            // added from the first one stay.
            _form.Binds[r] = info;
            // Each non-blank relevant, readonly or required expression becomes a BindCondition
            // that targets the bind's own node. A value such as "false()" still creates one.
            foreach (var (name, kind) in new[] { ("relevant", BindCondition.Kind.Relevant), ("readonly", BindCondition.Kind.ReadOnly), ("required", BindCondition.Kind.Required) })
            {
                var value = (string)bind.Attribute(name);
                if (string.IsNullOrWhiteSpace(value))
                    continue;
                var condition = new BindCondition(ParseExpression(bind, name, value), r, kind);
                condition.AddTarget(r);
                _form.AddTriggerable(condition);
            }
            var calculate = (string)bind.Attribute("calculate");
            if (!string.IsNullOrWhiteSpace(calculate))
            {
                var recalculate = new Recalculate(ParseExpression(bind, "calculate", calculate), r);
                recalculate.AddTarget(r);
                _form.AddTriggerable(recalculate);
            }
            var constraint = (string)bind.Attribute("constraint");
            // The constraint is kept on the BindInfo, not registered as a triggerable.
            if (!string.IsNullOrWhiteSpace(constraint))
                info.Constraint = ParseExpression(bind, "constraint", constraint);
        }

        private static int DataTypeOf(string type)
        {
            // Drops any prefix and ignores case: "xsd:int" and "Int" both give "int". Without a
            // colon, IndexOf returns -1 and the whole string is used. Unknown types fall back to
            // text.
            switch (type == null ? null : type.Substring(type.IndexOf(':') + 1).ToLowerInvariant())
            {
                case null: case "string": return Constants.DATATYPE_TEXT;
                case "int": case "integer": return Constants.DATATYPE_INT;
                case "long": return Constants.DATATYPE_LONG;
                case "decimal": case "double": case "float": return Constants.DATATYPE_DECIMAL;
                case "date": return Constants.DATATYPE_DATE;
                case "time": return Constants.DATATYPE_TIME;
                case "datetime": return Constants.DATATYPE_DATETIME;
                case "select1": return Constants.DATATYPE_CHOICE;
                case "select": return Constants.DATATYPE_CHOICE_LIST;
                case "boolean": return Constants.DATATYPE_BOOLEAN;
                case "geopoint": return Constants.DATATYPE_GEOPOINT;
                case "barcode": return Constants.DATATYPE_BARCODE;
                case "barcodescan": return Constants.DATATYPE_BARCODESCAN;
                case "binary": return Constants.DATATYPE_BINARY;
                default: return Constants.DATATYPE_TEXT;
            }
        }

        #endregion

        #region body

        private static Dictionary<string, string> Attributes(XElement e)
        {
            var attributes = new Dictionary<string, string>();
            foreach (var a in e.Attributes())
                if (!a.IsNamespaceDeclaration)
                    attributes[a.Name.LocalName] = a.Value;
            return attributes;
        }

        private void ParseChildren(XElement container, FormElementBase parent, TreeReference parentRef)
        {
            foreach (var e in container.Elements())
            {
                FormElementBase element;
                switch (e.Name.LocalName)
                {
                    case "group": element = ParseGroup(e, parent, parentRef, false); break;
                    case "repeat": element = ParseGroup(e, parent, parentRef, true); break;
                    case "input": element = ParseQuestion(e, parentRef, Constants.CONTROL_INPUT); break;
                    case "select1": element = ParseQuestion(e, parentRef, Constants.CONTROL_SELECT_ONE); break;
                    case "select": element = ParseQuestion(e, parentRef, Constants.CONTROL_SELECT_MULTI); break;
                    case "trigger": element = ParseQuestion(e, parentRef, Constants.CONTROL_TRIGGER); break;
                    case "upload": element = ParseQuestion(e, parentRef, UploadControl((string)e.Attribute("mediatype"))); break;
                    // Labels, hints, items and any other unknown elements are skipped here;
                    // ParseCommon and ParseQuestion read the ones they need.
                    default: continue;
                }
                element.Parent = parent;
                parent.Children.Add(element);
            }
        }

        private static int UploadControl(string mediaType)
        {
            if (mediaType == null)
                return Constants.CONTROL_FILE_CHOOSE;
            if (mediaType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
                return Constants.CONTROL_IMAGE_CHOOSE;
            if (mediaType.StartsWith("audio", StringComparison.OrdinalIgnoreCase))
                return Constants.CONTROL_AUDIO_CAPTURE;
            if (mediaType.StartsWith("video", StringComparison.OrdinalIgnoreCase))
                return Constants.CONTROL_VIDEO_CAPTURE;
            return Constants.CONTROL_FILE_CHOOSE;
        }

        private void ParseCommon(XElement e, FormElementBase element, TreeReference parentRef, string refAttribute)
        {
            element.Attributes = Attributes(e);
            // Falls back to the bind attribute, resolved like a path against the enclosing
            // reference.
            var path = (string)e.Attribute(refAttribute) ?? (string)e.Attribute("bind");
            if (path != null)
                element.Bind = new XPathReference(Reference(path, parentRef));
            var label = e.Element(XName.Get("label", XFormsNs));
            if (label != null)
            {
                element.TextID = XFormUtils.ITextId((string)label.Attribute("ref"));
                // Inline label text is read only when the label has no itext reference; the hint
                // follows the same rule.
                if (element.TextID == null)
                    element.LabelInnerText = InnerText(label);
            }
            var hint = e.Element(XName.Get("hint", XFormsNs));
            if (hint != null)
            {
                element.HintTextID = XFormUtils.ITextId((string)hint.Attribute("ref"));
                if (element.HintTextID == null)
                    element.HintInnerText = InnerText(hint);
            }
        }

        private GroupDef ParseGroup(XElement e, FormElementBase parent, TreeReference parentRef, bool repeat)
        {
            var group = new GroupDef { Repeat = repeat, Children = new List<FormElementBase>(), Parent = parent };
            ParseCommon(e, group, parentRef, repeat ? "nodeset" : "ref");
            if (repeat)
            {
                if (group.Bind == null)
                    throw new XFormParseException("A repeat has no nodeset");
                _repeats.Add(group.Bind.TreeRef);
            }
            // A group without a ref passes the enclosing reference down, so its children resolve
            // as if it were absent.
            ParseChildren(e, group, group.Bind?.TreeRef ?? parentRef);
            return group;
        }

        private QuestionDef ParseQuestion(XElement e, TreeReference parentRef, int controlType)
        {
            var q = new QuestionDef { ControlType = controlType };
            ParseCommon(e, q, parentRef, "ref");
            if (q.Bind == null)
                throw new XFormParseException("A " + e.Name.LocalName + " control has no ref");
            q.AppearanceAttr = q.GetAttributeValue("appearance");
            q.AlwaysShowValueAttr = q.GetAttributeValue("alwaysShowValue");
            var items = e.Elements(XName.Get("item", XFormsNs)).ToList();
            if (items.Count > 0)
                q.Choices = items.Select((item, i) =>
                {
                    var label = item.Element(XName.Get("label", XFormsNs));
                    var textId = XFormUtils.ITextId((string)label?.Attribute("ref"));
                    // Holds [value, inline label] with display column 1; the label cell is empty
                    // when the item uses itext.
                    return new SelectChoice
                    {
                        Data = new List<string> { item.Element(XName.Get("value", XFormsNs))?.Value ?? string.Empty, textId == null && label != null ? InnerText(label) : string.Empty },
                        Index = i,
                        DisplayColumn = 1,
                        UseDSDisplayCol = false,
                        TextID = textId,
                    };
                }).ToList();
            var filters = q.GetAttributeValue("filters");
            if (!string.IsNullOrWhiteSpace(filters))
                q.DataSourceFilters = JsonSerializer.DeserializeFromString<List<RowFormula>>(filters.Replace('\'', '"'));
            // A later question bound to the same reference replaces this one here.
            _form.QuestionsByRef[q.Bind.TreeRef] = q;
            return q;
        }

        #endregion

        #region instance

        private TreeElement BuildNode(XElement x, TreeReference parentGeneric, int multiplicity)
        {
            // A generic reference for this node is needed because Binds and _repeats are keyed by
            // names only.
            var generic = parentGeneric.ExtendRef(x.Name.LocalName, TreeReference.IndexUnbound);
            var node = new TreeElement(x.Name.LocalName, multiplicity) { Namespace = x.Name.NamespaceName == string.Empty ? null : x.Name.NamespaceName };
            foreach (var a in x.Attributes())
                if (!a.IsNamespaceDeclaration && a.Name != XName.Get("template", JavaRosaNs))
                    node.SetAttribute(a.Name.NamespaceName == string.Empty ? null : a.Name.NamespaceName, a.Name.LocalName, a.Value);
            var children = x.Elements().ToList();
            _form.Binds.TryGetValue(generic, out var bind);
            // Without a bind, leaves are text and inner nodes have DATATYPE_NULL.
            node.DataType = bind?.DataType ?? (children.Count == 0 ? Constants.DATATYPE_TEXT : Constants.DATATYPE_NULL);
            if (children.Count == 0)
            {
                node.SetValue(FormDef.NewAnswer(node.DataType, x.Value));
                return node;
            }
            foreach (var c in children)
            {
                var childGeneric = generic.ExtendRef(c.Name.LocalName, TreeReference.IndexUnbound);
                TreeElement child;
                if (_repeats.Contains(childGeneric))
                {
                    var marker = XName.Get("template", JavaRosaNs);
                    // If any sibling with this name carries the template marker, only the marked
                    // ones become templates. Otherwise the first element with the name becomes the
                    // template, because none exists yet, and later ones get GetChildMultiplicity.
                    // Both kinds are marked Repeatable.
                    bool template = children.Any(x => x.Name == c.Name && x.Attribute(marker) != null)
                        ? c.Attribute(marker) != null
                        : node.GetChild(c.Name.LocalName, TreeReference.IndexTemplate) == null;
                    child = BuildNode(c, generic, template ? TreeReference.IndexTemplate : node.GetChildMultiplicity(c.Name.LocalName));
                    child.Repeatable = true;
                }
                else
                    child = BuildNode(c, generic, node.GetChildMultiplicity(c.Name.LocalName));
                node.AddChild(child);
            }
            return node;
        }

        /// <summary>The layout's instance element for a generic reference, or null.</summary>
        private XElement InstanceElement(TreeReference r)
        {
            // The reference must start with the instance root's name.
            if (r.Size == 0 || r.GetName(0) != _instanceRoot.Name.LocalName)
                return null;
            var x = _instanceRoot;
            for (int i = 1; i < r.Size && x != null; i++)
                x = x.Elements().FirstOrDefault(c => c.Name.LocalName == r.GetName(i));
            return x;
        }

        /// <summary>Binds a question to the data source named by its instance node's slistid (a formula data source when the id says so).</summary>
        private void AttachDataSource(QuestionDef q)
        {
            var node = InstanceElement(q.Bind.TreeRef);
            var slistId = (string)node?.Attribute("slistid");
            if (string.IsNullOrEmpty(slistId))
                return;
            // The question's own attribute wins over the instance node's.
            string Setting(string name) => q.GetAttributeValue(name) ?? (string)node.Attribute(name);
            q.ValueColumn = int.TryParse(Setting("valueColumn"), out var vc) ? vc : 0;
            // A missing or non-numeric displayColumn switches to the source's own display column,
            // with DisplayColumn 0. A missing valueColumn gives 0.
            q.UseDSDisplayCol = !int.TryParse(Setting("displayColumn"), out var dc);
            q.DisplayColumn = q.UseDSDisplayCol ? 0 : dc;
            if (FormulaDataSource.IsFormulaDataSourceId(slistId))
            {
                var id = Guid.Parse(slistId);
                if (!_formulaSources.TryGetValue(id, out var fds))
                {
                    // Created and added to FormulaDataSources only for the first question with
                    // this id.
                    _formulaSources[id] = fds = new FormulaDataSource(id, _form);
                    _form.FormulaDataSources.Add(fds);
                }
                q.DataSource = fds;
                // Columns are read from columnFormula0 onward and stop at the first gap; a missing
                // name becomes "column" plus the number. IsFormulaDataSource is set only when at
                // least one column exists, but every question is registered.
                for (int i = 0; q.GetAttributeValue("columnFormula" + i) != null; i++)
                {
                    q.IsFormulaDataSource = true;
                    fds.AddColumn(q.GetAttributeValue("columnName" + i) ?? "column" + i, q.GetAttributeValue("columnFormula" + i));
                }
                fds.RegisterQuestion(q);
                return;
            }
            var ds = _dataSources.TryGetValue(slistId, out var found) ? found : _dataSources.FirstOrDefault(kv => string.Equals(kv.Key, slistId, StringComparison.OrdinalIgnoreCase)).Value;
            // An unknown slistid leaves the question without a source and keeps its static items.
            if (ds == null)
                return;
            q.DataSource = ds;
            // Copies only when a value column or an explicit display column is set. valueColumn 2
            // with displayColumn 3 copies each row with cell 0 replaced by cell 2 and shows cell
            // 3. Otherwise the source's list object is used.
            q.Choices = q.ValueColumn != 0 || !q.UseDSDisplayCol
                ? SelectChoice.CopyListWithNewIndices(ds.Choices, q.ValueColumn, q.DisplayColumn, q.UseDSDisplayCol)
                : ds.Choices;
        }

        #endregion

        /// <summary>Reads instance XML (as GetSubmissionXml writes it) into a FormInstance of untyped values, attributes kept.</summary>
        public static FormInstance RestoreDataModel(string instanceXml, Type restorableType)
        {
            XElement root;
            try
            {
                // Only XML syntax errors become XFormParseException.
                root = XElement.Parse(instanceXml);
            }
            catch (XmlException e)
            {
                throw new XFormParseException("The saved answers are not valid XML: " + e.Message);
            }
            return new FormInstance(Restore(root, 0));
        }

        private static TreeElement Restore(XElement x, int multiplicity)
        {
            var node = new TreeElement(x.Name.LocalName, multiplicity) { Namespace = x.Name.NamespaceName == string.Empty ? null : x.Name.NamespaceName };
            foreach (var a in x.Attributes())
                if (!a.IsNamespaceDeclaration)
                    node.SetAttribute(a.Name.NamespaceName == string.Empty ? null : a.Name.NamespaceName, a.Name.LocalName, a.Value);
            if (!x.HasElements)
                node.SetValue(new UncastData(x.Value));
            foreach (var c in x.Elements())
                node.AddChild(Restore(c, node.GetChildMultiplicity(c.Name.LocalName)));
            return node;
        }
    }
}

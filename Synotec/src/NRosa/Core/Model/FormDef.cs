/*
 * Keeps the parsed form tree with its main instance and re-runs calculations, relevance and other
 * triggerables when answers change. Initialize sets start preloads, then BuildGraph indexes
 * triggerables by the generic references they read and sorts them so writers come before readers.
 * It then evaluates them all, fills list-field companions and starts formula data sources. Later,
 * SetValue stores an answer and its companions through SetValueQuiet. Propagate then walks the
 * trigger index to collect affected triggerables, re-runs them in graph order and alerts labels
 * that read changed nodes. Until Initialize has run, values are stored without any re-evaluation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Data.Helper;
using NRosa.Core.Model.Instance;
using NRosa.Core.Services.Locale;
using NRosa.Form.Api;
using NRosa.Xform.Util;
using NRosa.Xpath;
using NRosa.Xpath.Expr;
using Synotec.Common;
using Synotec.Common.Utils;

namespace NRosa.Core.Model
{
    /// <summary>
    /// The parsed form: its elements, main instance, itext, binds, and the triggerables
    /// (calculate, relevant, readonly, required and those added by the app) kept as a dependency
    /// graph that is re-run when a value changes.
    /// </summary>
    public class FormDef : FormElementBase
    {
        /// <summary>
        /// Set through SetInstance. Index building, graph building and evaluation all resolve
        /// references against it, so it must be set before Initialize.
        /// </summary>
        private FormInstance _instance;
        /// <summary>
        /// Created on first use by exprEvalContext and then cached, so it keeps the root it was
        /// built with unless SetEvaluationContext replaces it. Each evaluation makes a child
        /// context of it.
        /// </summary>
        private EvaluationContext _ec;
        private readonly Localizer _localizer = new Localizer();
        /// <summary>
        /// After BuildGraph this list is in dependency order. RecomputeAll and Propagate both walk
        /// it in that order.
        /// </summary>
        private readonly List<Triggerable> _triggerables = new List<Triggerable>();
        /// <summary>
        /// Maps each generic reference a triggerable reads to the triggerables reading it. Because
        /// repeat indexes are dropped, a change in any repeat instance finds the same entry.
        /// </summary>
        private readonly Dictionary<TreeReference, List<Triggerable>> _triggerIndex = new Dictionary<TreeReference, List<Triggerable>>();
        /// <summary>
        /// Pairs of (watched field, list owner) that already have a FilterObserver. This stops
        /// repeated filter initialisation from registering a second observer for the same pair.
        /// </summary>
        private readonly HashSet<(TreeElement, TreeElement)> _filterObservers = new HashSet<(TreeElement, TreeElement)>();
        /// <summary>
        /// Each element whose label or hint placeholders read nodes, with the generic references
        /// read. Propagate uses it to alert the text observers of those elements.
        /// </summary>
        private readonly List<Tuple<FormElementBase, List<TreeReference>>> _labelWatches = new List<Tuple<FormElementBase, List<TreeReference>>>();
        /// <summary>
        /// Set at the start of Initialize. Before that, Propagate returns at once and
        /// AddTriggerable only registers.
        /// </summary>
        private bool _initialized;

        /// <summary>Bind details by generic node reference.</summary>
        internal readonly Dictionary<TreeReference, BindInfo> Binds = new Dictionary<TreeReference, BindInfo>();

        /// <summary>Questions by generic node reference.</summary>
        internal readonly Dictionary<TreeReference, QuestionDef> QuestionsByRef = new Dictionary<TreeReference, QuestionDef>();

        /// <summary>
        /// Each entry is started by Initialize with its worker, after the first evaluation.
        /// </summary>
        internal readonly List<FormulaDataSource> FormulaDataSources = new List<FormulaDataSource>();

        /// <summary>
        /// Per-bind details. Validate uses Constraint, GetConstraintMessage uses ConstraintMsg, and
        /// Preload uses Preload and PreloadParams.
        /// </summary>
        internal class BindInfo
        {
            public TreeReference Ref;
            public int DataType;
            public XPathConditional Constraint;
            public string ConstraintMsg;
            /// <summary>
            /// Preload acts on the values "timestamp" and "date" and skips any other.
            /// </summary>
            public string Preload;
            public string PreloadParams;
        }

        public FormDef()
        {
            Children = new List<FormElementBase>();
        }

        public FormInstance Instance => _instance;

        internal void SetInstance(FormInstance instance) => _instance = instance;

        /// <summary>
        /// If no instance is set when first read, the context is anchored at a null reference.
        /// </summary>
        public EvaluationContext exprEvalContext => _ec ?? (_ec = new EvaluationContext(_instance?.GetRoot()?.GetRef()));

        public bool IsLoadingExistingEntry { get; set; }

        public void SetEvaluationContext(EvaluationContext ec) => _ec = ec;

        public Localizer GetLocalizer() => _localizer;

        public void LocaleChanged(string locale, Localizer localizer) => _localizer.SetLocale(locale);

        /// <summary>
        /// A non-empty form is appended after a semicolon. For example, GetIText("q1", "long")
        /// looks up "q1;long", while a null or empty form looks up "q1".
        /// </summary>
        public string GetIText(string textID, string form)
        {
            if (textID == null)
                return null;
            return _localizer.GetText(string.IsNullOrEmpty(form) ? textID : textID + ";" + form);
        }

        public FormElementBase GetChild(FormIndex index)
        {
            // Null indexes and indexes outside the form give null.
            if (index == null || !index.IsInForm)
                return null;
            // Descends one level per depth step by child position. For example, local positions
            // {2, 0} give Children[2].Children[0].
            FormElementBase e = this;
            for (int i = 0; i < index.GetDepth(); i++)
                e = e.Children[index.LocalAt(i)];
            return e;
        }

        #region indexes

        /// <summary>An index for the given child numbers and repeat instance numbers, with its instance reference.</summary>
        internal FormIndex BuildIndex(int[] local, int[] instances)
        {
            // r grows level by level, since each child's reference is contextualised against its
            // parent's. local and instances are read in step, so they need the same length.
            TreeReference r = null;
            FormElementBase e = this;
            for (int i = 0; i < local.Length; i++)
            {
                e = e.Children[local[i]];
                r = ElementRef(e, r, instances[i]);
            }
            return new FormIndex(local, instances, r);
        }

        /// <summary>Concrete reference of e under parentRef; an unbound group shares its parent's.</summary>
        private TreeReference ElementRef(FormElementBase e, TreeReference parentRef, int instance)
        {
            // An element with no bound reference copies its parent's reference, or uses the
            // instance root at the top level.
            if (e.Bind?.TreeRef == null)
                return parentRef?.Clone() ?? _instance.GetRoot().GetRef();
            // Contextualising against the parent copies the parent's repeat indexes. If that
            // yields null, the element's own reference is cloned unanchored.
            var r = parentRef == null ? e.Bind.TreeRef.Clone() : e.Bind.TreeRef.Contextualize(parentRef) ?? e.Bind.TreeRef.Clone();
            // Any step still unbound points at the first instance. For example, rep(unbound)/q
            // becomes rep[0]/q.
            for (int k = 0; k < r.Size; k++)
                if (r.GetMultiplicity(k) == TreeReference.IndexUnbound)
                    r.SetMultiplicity(k, 0);
            // Repeat groups take the requested instance number on their last step. For other
            // elements, the instances entry is not read.
            if (e is GroupDef g && g.Repeat)
                r.SetMultiplicity(r.Size - 1, instance);
            // A table or gallery bound to its rows' own nodeset stands on their template while it has no row.
            else if (IsTableHost(e) && _instance.ResolveReference(r) == null)
                r.SetMultiplicity(r.Size - 1, TreeReference.IndexTemplate);
            return r;
        }

        /// <summary>The node at reference, or its repeat template when no such instance exists.</summary>
        internal TreeElement NodeOrTemplate(TreeReference reference)
        {
            // The reference is returned unchanged on a hit. A null reference gives null.
            var node = _instance.ResolveReference(reference);
            if (node != null || reference == null)
                return node;
            // Walks up the parents recursively. Each level takes the template child if one exists,
            // else instance 0. For example, /data/rep[3]/q with no rep[3] resolves /data, takes
            // its rep template, then that template's q. A one-step reference that does not resolve
            // gives null.
            var parent = reference.Size > 1 ? NodeOrTemplate(reference.GetParentRef()) : null;
            return parent?.GetChild(reference.GetNameLast(), TreeReference.IndexTemplate) ?? parent?.GetChild(reference.GetNameLast(), 0);
        }

        /// <summary>A group shown as one page: field-list, or the row group of a table or gallery repeat.</summary>
        internal static bool IsPageElement(FormElementBase e)
        {
            if (!(e is GroupDef g))
                return false;
            // The field-list appearance is compared ignoring case.
            if (string.Equals(g.Appearance, Constants.APPEARANCE_FIELD_LIST, StringComparison.OrdinalIgnoreCase))
                return true;
            // Otherwise the element must be a non-repeat group directly inside a repeat whose
            // parent is a table or gallery host.
            return !g.Repeat && e.Parent is GroupDef p && p.Repeat && IsTableHost(p.Parent);
        }

        /// <summary>A (non-repeat) table or gallery group holding the repeat of its rows.</summary>
        internal static bool IsTableHost(FormElementBase e)
        {
            // At least one direct child must be a repeat group. Rows nested deeper do not count.
            return e is GroupDef g && !g.Repeat && (g.IsTableWidget || g.IsGalleryWidget) && g.Children.Any(c => c is GroupDef r && r.Repeat);
        }

        #endregion

        #region initialisation and triggerables

        /// <summary>Builds the dependency graph, evaluates every triggerable and starts the formula data sources.</summary>
        public void Initialize(IWorker worker, bool newInstance, bool fromFieldParams = false)
        {
            // Set before any evaluation. From here on, Propagate runs and AddTriggerable evaluates
            // new triggerables at once.
            _initialized = true;
            // Start preloads are written before the graph is built, so the first evaluation sees
            // them. An existing entry opened with neither flag keeps its stored values.
            if (newInstance || fromFieldParams)
                Preload("start");
            BuildGraph();
            // Evaluates every triggerable in every expanded context, in the order BuildGraph
            // produced.
            RecomputeAll(null);
            // Companions are filled after the calculations so they match computed answers. Each
            // generic question reference is expanded over its repeat instances. The changes made
            // here are not propagated.
            if (newInstance || fromFieldParams)
                foreach (var q in QuestionsByRef)
                    foreach (var r in _instance.ExpandReference(q.Key))
                        FillCompanions(_instance.ResolveReference(r), q.Value);
            foreach (var fds in FormulaDataSources)
                fds.Initialize(worker);
        }

        /// <summary>Sets the jr:preload timestamp (or date "today") nodes whose preload parameter is when.</summary>
        private void Preload(string when)
        {
            // Takes binds whose preload parameter equals when, ignoring case. During the "start"
            // pass, binds whose parameter is exactly "today" are taken too.
            foreach (var bind in Binds.Values.Where(b => b.Preload != null && (string.Equals(b.PreloadParams, when, StringComparison.OrdinalIgnoreCase) || when == "start" && b.PreloadParams == "today")))
            {
                if (bind.Preload != "timestamp" && bind.Preload != "date")
                    continue;
                foreach (var r in _instance.ExpandReference(bind.Ref))
                {
                    var node = _instance.ResolveReference(r);
                    // Date nodes get the current date as DateData. Nodes of any other type get
                    // DateTimeData of the current moment.
                    if (node.DataType == Constants.DATATYPE_DATE)
                        node.SetValue(new DateData(DateTime.Now));
                    else
                        node.SetValue(new DateTimeData(DateTime.Now));
                }
            }
        }

        /// <summary>Sets the preloads taken when the entry is saved (jr:preloadParams="end").</summary>
        internal void PostProcessInstance() => Preload("end");

        /// <summary>Registers a triggerable, also after Initialize (then it is evaluated at once). An equal one takes the new targets and is returned instead.</summary>
        public Triggerable AddTriggerable(Triggerable t)
        {
            // Equality is decided by Triggerable.Equals. On a match, the new targets are merged
            // into the registered one instead of adding a second entry.
            var existing = _triggerables.FirstOrDefault(e => e.Equals(t));
            if (existing != null)
            {
                foreach (var target in t.Targets)
                    existing.AddTarget(target);
                // The graph is rebuilt because new targets can change the order, but the merged
                // triggerable is not re-evaluated here.
                if (_initialized)
                    BuildGraph();
                return existing;
            }
            _triggerables.Add(t);
            if (_initialized)
            {
                // Added late, so it is evaluated at once in every expansion of its context.
                BuildGraph();
                foreach (var ctx in Contexts(t, null))
                    Evaluate(t, ctx);
            }
            return t;
        }

        private List<TreeReference> TriggersOf(Triggerable t)
        {
            // A triggerable without an expression reads nothing. It appears in no index entry, so
            // Propagate never reaches it and only full recomputes run it.
            return t.Expression?.GetTriggers(t.ContextRef, _instance) ?? new List<TreeReference>();
        }

        /// <summary>Indexes the triggerables by the nodes they read and orders them so that one runs after those it reads from.</summary>
        private void BuildGraph()
        {
            _triggerIndex.Clear();
            var triggers = new Dictionary<Triggerable, List<TreeReference>>();
            foreach (var t in _triggerables)
            {
                // Read references are made generic so that all repeat instances share one key.
                triggers[t] = TriggersOf(t).Select(r => r.GenericRef()).ToList();
                foreach (var r in triggers[t])
                {
                    if (!_triggerIndex.TryGetValue(r, out var list))
                        _triggerIndex[r] = list = new List<Triggerable>();
                    // Duplicates are skipped so that a triggerable is listed once per reference it
                    // reads.
                    if (!list.Contains(t))
                        list.Add(t);
                }
            }
            // Maps each generic target to the cascading triggerables that write it. Triggerables
            // for which CanCascade is false are never producers.
            var producers = new Dictionary<TreeReference, List<Triggerable>>();
            foreach (var t in _triggerables.Where(t => t.CanCascade()))
                foreach (var g in t.Targets.Select(r => r.GenericRef()))
                {
                    if (!producers.TryGetValue(g, out var list))
                        producers[g] = list = new List<Triggerable>();
                    list.Add(t);
                }
            // For each triggerable, the set of other triggerables that write something it reads.
            // Leaving itself out keeps self-reference from blocking it.
            var pending = _triggerables.ToDictionary(t => t, t => new HashSet<Triggerable>(triggers[t].SelectMany(r => producers.TryGetValue(r, out var p) ? p : new List<Triggerable>()).Where(p => p != t)));
            var ordered = new List<Triggerable>();
            while (pending.Count > 0)
            {
                // Each pass takes every triggerable whose producers have all been ordered, keeping
                // list order within the pass. For example, if A writes x, B reads x and writes y,
                // and C reads y, the passes are A, then B, then C.
                var ready = _triggerables.Where(t => pending.ContainsKey(t) && !pending[t].Any(pending.ContainsKey)).ToList();
                // Nothing ready means a cycle, so the first remaining one is forced out to break
                // it. Each pass removes at least one entry, so the loop ends.
                if (ready.Count == 0)
                    ready.Add(_triggerables.First(pending.ContainsKey));
                ordered.AddRange(ready);
                foreach (var t in ready)
                    pending.Remove(t);
            }
            _triggerables.Clear();
            _triggerables.AddRange(ordered);
            // Label watches are rebuilt along with the graph.
            WatchLabels();
        }

        /// <summary>Notes the nodes read by the {{name}} and {{( formula )}} placeholders of each label and hint.</summary>
        private void WatchLabels()
        {
            _labelWatches.Clear();
            foreach (var e in Descendants(this).Where(d => d.Bind != null))
            {
                // Collects the raw label, long label and hint of every locale, plus the inline
                // label and hint texts, joined with spaces.
                var text = string.Join(" ", _localizer.Locales.SelectMany(l => new[] { _localizer.GetRawText(l, e.TextID ?? string.Empty), _localizer.GetRawText(l, e.TextID + ";long"), _localizer.GetRawText(l, e.HintTextID ?? string.Empty) })
                    .Concat(new[] { e.LabelInnerText, e.HintInnerText }).Where(t => t != null));
                // Elements with no brace in any text have no placeholders to watch.
                if (!text.Contains("{"))
                    continue;
                var triggers = new List<TreeReference>();
                // Each formula block adds the triggers of its expression, read relative to the
                // element's bound reference. The expression is taken from whichever of the regex's
                // first two groups has text. The block is then cut out, so its contents are not
                // scanned again as data names.
                text = FormulaUtils.EvalRegex.Replace(text, m =>
                {
                    try
                    {
                        triggers.AddRange(new XPathConditional(m.Groups[1].Success && m.Groups[1].Length > 0 ? m.Groups[1].Value : m.Groups[2].Value).GetTriggers(e.Bind.TreeRef, _instance));
                    }
                    catch (Exception ex) when (ex is XPathException || ex is NRosa.Xpath.Parser.XPathSyntaxException) { }
                    return string.Empty;
                });
                // The remaining name placeholders watch every node that carries that data name.
                foreach (Match m in FormulaUtils.DataNameRegex.Matches(text))
                    triggers.AddRange(_instance.FindByDataName(FormulaUtils.EnsureDataName(m.Groups[1].Value)).Select(n => n.GetRef()));
                // Elements whose placeholders read nothing are not watched.
                if (triggers.Count > 0)
                    _labelWatches.Add(Tuple.Create(e, triggers.Select(r => r.GenericRef()).ToList()));
            }
        }

        private IEnumerable<TreeReference> Contexts(Triggerable t, List<TreeReference> changed)
        {
            // A triggerable without a context reference runs at the instance root.
            var ctx = t.ContextRef ?? _instance.GetRoot().GetRef();
            if (changed == null || changed.Count == 0)
                return _instance.ExpandReference(ctx);
            // Each changed reference anchors the context, so only the affected repeat instances
            // re-run. For example, context /data/rep with change /data/rep[2]/a gives just
            // /data/rep[2]. Where anchoring fails, the whole context is expanded, and Distinct
            // keeps a context from running twice.
            return changed.SelectMany(c => _instance.ExpandReference(ctx.Contextualize(c) ?? ctx)).Distinct().ToList();
        }

        private void Evaluate(Triggerable t, TreeReference context)
        {
            // Each run gets a child of the shared context, anchored at the given reference.
            t.Apply(_instance, new EvaluationContext(exprEvalContext, context), this);
        }

        /// <summary>Runs every triggerable; with under set, only those whose context or a target lies under it.</summary>
        private void RecomputeAll(TreeReference under)
        {
            // Both loops iterate snapshots because evaluation can add triggerables or repeat
            // instances.
            foreach (var t in _triggerables.ToList())
                foreach (var ctx in Contexts(t, null).ToList())
                    if (under == null || under.IsParentOf(ctx, false) || t.Targets.Any(g => under.IsParentOf(g.Contextualize(ctx) ?? g, false)))
                        Evaluate(t, ctx);
        }

        /// <summary>Re-runs, in dependency order, the triggerables reading the changed nodes and those reading their targets.</summary>
        private void Propagate(List<TreeReference> changed)
        {
            // Does nothing before Initialize or when nothing changed.
            if (!_initialized || changed.Count == 0)
                return;
            var affected = new HashSet<Triggerable>();
            var seen = new HashSet<TreeReference>();
            // A breadth-first walk over generic references. seen stops the walk from visiting a
            // reference twice, so cyclic graphs still end.
            var queue = new Queue<TreeReference>(changed.Select(c => c.GenericRef()));
            while (queue.Count > 0)
            {
                var g = queue.Dequeue();
                if (!seen.Add(g) || !_triggerIndex.TryGetValue(g, out var list))
                    continue;
                foreach (var t in list)
                    if (affected.Add(t) && t.CanCascade())
                        foreach (var target in t.Targets)
                        {
                            queue.Enqueue(target.GenericRef());
                            foreach (var companion in CompanionRefs(target))
                                queue.Enqueue(companion);
                        }
            }
            // Affected triggerables run in graph order, not discovery order. Their contexts are
            // narrowed by the originally changed references, not by cascaded targets.
            foreach (var t in _triggerables.ToList())
                if (affected.Contains(t))
                    foreach (var ctx in Contexts(t, changed).ToList())
                        Evaluate(t, ctx);
            // Watches hit by any reference reached in the walk, cascaded ones included, alert
            // question and hint text on each instance of their element.
            foreach (var watch in _labelWatches.Where(w => w.Item2.Any(seen.Contains)).ToList())
                foreach (var r in _instance.ExpandReference(watch.Item1.Bind.TreeRef))
                {
                    var node = _instance.ResolveReference(r);
                    node.AlertStateObservers(FormElementStateChange.QuestionText);
                    node.AlertStateObservers(FormElementStateChange.HintText);
                }
        }

        public void TriggerTriggerables(TreeReference changedRef)
        {
            // A null reference is ignored.
            if (changedRef != null)
                Propagate(new List<TreeReference> { changedRef });
        }

        public void InitializeTriggerables(TreeReference rootRef, bool forceTrigger = false)
        {
            // Does nothing before Initialize or for a null root.
            if (!_initialized || rootRef == null)
                return;
            // First re-runs everything scoped under rootRef. It then propagates from each node it
            // expands to, so triggerables outside the subtree that read inside it also update.
            RecomputeAll(rootRef);
            Propagate(_instance.ExpandReference(rootRef));
        }

        public void InitializeTriggerablesForDataName(string dataName, bool forceTrigger = false)
        {
            // Runs once for each node found with that data name.
            foreach (var node in _instance.FindByDataName(dataName))
                InitializeTriggerables(node.GetRef(), forceTrigger);
        }

        /// <summary>Re-runs everything after repeat instances were added or removed.</summary>
        internal void RepeatsChanged() => RecomputeAll(null);

        #endregion

        #region values

        /// <summary>Stores an answer, fills the node's column companions and re-runs its dependants (also when unchanged, if forceTrigger).</summary>
        internal void SetValue(TreeElement element, IAnswerData data, bool forceTrigger)
        {
            // The changed list holds the element if its value changed, plus any companions that
            // changed.
            var changed = SetValueQuiet(element, data);
            if (changed.Count > 0 || forceTrigger)
            {
                // When forced with no change, propagation starts from the element itself.
                if (changed.Count == 0)
                    changed.Add(element.GetRef());
                Propagate(changed);
            }
        }

        private List<TreeReference> SetValueQuiet(TreeElement element, IAnswerData data)
        {
            var changed = new List<TreeReference>();
            // The element counts as changed only when its own SetValue reports a change.
            if (element.SetValue(data))
                changed.Add(element.GetRef());
            // Companions are refilled for any question node, whether or not its answer changed.
            if (QuestionsByRef.TryGetValue(element.GetRef().GenericRef(), out var q))
                changed.AddRange(FillCompanions(element, q));
            return changed;
        }

        public void SetAnswerAndTriggerAll(IAnswerData data, TreeReference reference, TreeElement element, bool forceTrigger = false)
        {
            // The given element is preferred, else the reference is resolved. If neither gives a
            // node, nothing happens. Dependants are re-run even when the value is unchanged.
            element = element ?? _instance.ResolveReference(reference);
            if (element != null)
                SetValue(element, data, true);
        }

        /// <summary>A calculate result cast to the node's data type.</summary>
        internal void SetCalculatedValue(TreeElement element, object result)
        {
            // DateTime results skip the text conversion and are wrapped directly below.
            string text = result is DateTime ? null : XPathFuncExpr.ToString(result, false);
            IAnswerData value;
            // Datetime nodes get DateTimeData and time nodes get TimeData. Nodes of any other type
            // get DateData.
            if (result is DateTime dt)
                value = element.DataType == Constants.DATATYPE_DATETIME ? new DateTimeData(dt) : element.DataType == Constants.DATATYPE_TIME ? new TimeData(dt) : new DateData(dt);
            else if (string.IsNullOrEmpty(text) || text == "NaN" || text == "Infinity" || text == "-Infinity")
                value = null;
            else
                value = NewAnswer(element.DataType, text);
            // Stored quietly, so only companions are updated and no dependants are re-run from
            // here.
            SetValueQuiet(element, value);
        }

        /// <summary>An answer of the given data type from its XForms text; text that does not fit the type is kept as text.</summary>
        internal static IAnswerData NewAnswer(int dataType, string text)
        {
            // Empty text means no answer.
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                switch (dataType)
                {
                    case Constants.DATATYPE_INT:
                    case Constants.DATATYPE_LONG:
                        // Whole-number types parse as a double in invariant culture and then
                        // truncate toward zero. For example, "3.9" gives 3, "-3.9" gives -3 and
                        // "1e3" gives 1000.
                        return new IntegerData((long)Math.Truncate(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture)));
                    case Constants.DATATYPE_DECIMAL:
                        // The invariant culture uses a dot for decimals. "1,5" fails to parse and
                        // ends up as StringData.
                        return new DecimalData(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
                    case Constants.DATATYPE_DATE: return new DateData().Cast(new UncastData(text));
                    case Constants.DATATYPE_TIME: return new TimeData().Cast(new UncastData(text));
                    case Constants.DATATYPE_DATETIME: return new DateTimeData().Cast(new UncastData(text));
                    case Constants.DATATYPE_CHOICE: return new SelectOneData().Cast(new UncastData(text));
                    case Constants.DATATYPE_CHOICE_LIST: return new SelectMultiData().Cast(new UncastData(text));
                    case Constants.DATATYPE_GEOPOINT: return new GeoPointData().Cast(new UncastData(text));
                }
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            // Reached when a parse fails or overflows, and for data types without a case above.
            // Other exceptions from the casts are not caught.
            return new StringData(text);
        }

        /// <summary>Generic references of the &lt;name&gt;zz&lt;N&gt; siblings of a list field.</summary>
        private IEnumerable<TreeReference> CompanionRefs(TreeReference target)
        {
            // Only questions with a data source have companions.
            var g = target.GenericRef();
            if (!QuestionsByRef.TryGetValue(g, out var q) || q.DataSource == null)
                yield break;
            var parent = g.GetParentRef();
            // Candidates come from both question and bind references, without duplicates. They
            // must have the same depth, sit under the same parent and carry a companion name.
            foreach (var r in QuestionsByRef.Keys.Concat(Binds.Keys).Distinct())
                if (r.Size == g.Size && parent.IsParentOf(r, true) && IsCompanionName(g.GetNameLast(), r.GetNameLast(), out _))
                    yield return r;
        }

        private static bool IsCompanionName(string name, string candidate, out int column)
        {
            column = -1;
            var prefix = name + FormulaUtils.INTERNALSUFFIX;
            return candidate.StartsWith(prefix, StringComparison.Ordinal) && int.TryParse(candidate.Substring(prefix.Length), out column);
        }

        /// <summary>Sets each &lt;name&gt;zz&lt;N&gt; sibling of a list field to column N of the selected row(s).</summary>
        private List<TreeReference> FillCompanions(TreeElement element, QuestionDef q)
        {
            var changed = new List<TreeReference>();
            // Nothing is filled for parentless nodes or questions without a data source.
            if (element?.Parent == null || q.DataSource == null)
                return changed;
            List<string> values = null;
            var answer = element.GetValue();
            // A single choice gives its value and a multiple choice gives each value. Any other
            // answer is serialised and split on the serializer's delimiter.
            if (answer?.Value is Selection one)
                values = new List<string> { one.GetValue() };
            else if (answer?.Value is List<Selection> many)
                values = many.Select(s => s.GetValue()).ToList();
            else if (answer != null)
                values = XFormAnswerDataSerializer.SerializeAnswerData(answer)?.Split(XFormAnswerDataSerializer.Delimiter).ToList();
            // Values with no matching row are dropped. The rest keep their order.
            var rows = (values ?? new List<string>()).Select(v => FindRow(q, v)).Where(r => r != null).ToList();
            for (int i = 0; i < element.Parent.GetNumChildren(); i++)
            {
                var sibling = element.Parent.GetChildAt(i);
                // Template siblings and non-companion siblings are skipped.
                if (sibling.IsTemplate || !IsCompanionName(element.Name, sibling.Name, out int column))
                    continue;
                // Joins the column's cells of the matched rows, with a missing cell as empty text.
                // For example, two rows with column cells "A" and "B" give A and B joined by the
                // delimiter.
                var text = string.Join(XFormAnswerDataSerializer.Delimiter.ToString(), rows.Select(r => r.CellString(column) ?? string.Empty));
                // With no matched row, the companion is cleared. Otherwise the joined text is cast
                // to the companion's own data type.
                if (sibling.SetValue(rows.Count == 0 ? null : NewAnswer(sibling.DataType, text)))
                    changed.Add(sibling.GetRef());
            }
            return changed;
        }

        private static RowData FindRow(QuestionDef q, string value)
        {
            if (value == null)
                return null;
            // Looks first in the data source's rows, or the question's choices when the source has
            // none, matching the value column. If nothing matches, it falls back to the question
            // choices' Value().
            var source = q.DataSource.Choices ?? q.Choices;
            var row = source?.FirstOrDefault(c => c.CellString(q.ValueColumn) == value);
            return row ?? q.Choices?.FirstOrDefault(c => c.Value() == value);
        }

        #endregion

        #region validation

        private static bool IsEmpty(IAnswerData data)
        {
            // Null data, an empty selection list and answers that serialise to empty text all
            // count as empty.
            if (data?.Value == null)
                return true;
            if (data.Value is List<Selection> list)
                return list.Count == 0;
            return string.IsNullOrEmpty(XFormAnswerDataSerializer.SerializeAnswerData(data));
        }

        /// <summary>Required and constraint of data at node, evaluated as if it were the node's value.</summary>
        internal AnswerValidationResult Validate(TreeElement node, IAnswerData data, QuestionDef q)
        {
            // Missing or non-relevant nodes always pass.
            if (node == null || !node.IsRelevant())
                return AnswerValidationResult.OK;
            bool empty = IsEmpty(data);
            // An empty answer is checked only against required, and constraints are not run on it.
            // The ignoreReqChecks attribute set to true lets a required question stay empty.
            if (empty)
                return node.IsRequired() && q?.GetAttributeValueBool("ignoreReqChecks") != true ? AnswerValidationResult.RequiredButEmpty : AnswerValidationResult.OK;
            // Nodes whose bind has no constraint pass any non-empty answer.
            if (!Binds.TryGetValue(node.GetRef().GenericRef(), out var bind) || bind.Constraint == null)
                return AnswerValidationResult.OK;
            var instance = _instance;
            var nodeRef = node.GetRef();
            // If the candidate serialises differently from the stored value, the constraint runs
            // on a deep copy holding the candidate, leaving the real instance untouched.
            if (XFormAnswerDataSerializer.SerializeAnswerData(node.GetValue()) != XFormAnswerDataSerializer.SerializeAnswerData(data))
            {
                instance = new FormInstance(_instance.GetRoot().DeepCopy(true));
                instance.ResolveReference(nodeRef)?.SetValue(data);
            }
            // The context is anchored at the node, so the constraint's relative paths start there.
            return bind.Constraint.Eval(instance, new EvaluationContext(exprEvalContext, nodeRef)) ? AnswerValidationResult.OK : AnswerValidationResult.ConstraintViolated;
        }

        internal string GetConstraintMessage(TreeReference nodeRef)
        {
            // Nodes without bind details have no message.
            return Binds.TryGetValue(nodeRef.GenericRef(), out var bind) ? LocalizedAttribute(bind.ConstraintMsg) : null;
        }

        /// <summary>Text of an attribute that may name itext (jr:itext('id')).</summary>
        internal string LocalizedAttribute(string value)
        {
            var id = XFormUtils.ITextId(value);
            // An attribute naming an itext id gives that text in the current locale. Any other
            // value is returned as is.
            return id != null ? GetIText(id, null) : value;
        }

        #endregion

        #region texts

        /// <summary>Fills {{name}} placeholders and {{( formula )}} blocks relative to contextRef.</summary>
        public string FillTemplateString(string template, TreeReference contextRef)
        {
            // Null, empty or brace-free templates are returned unchanged.
            if (string.IsNullOrEmpty(template) || !template.Contains("{"))
                return template;
            var ec = new EvaluationContext(exprEvalContext, contextRef);
            // Formula blocks are evaluated first. The data names left over are then filled
            // relative to contextRef.
            var text = ec.ReplaceEvals(template, false, false, _instance);
            return this.ReplaceDataNames(text, IndexForRef(contextRef));
        }

        /// <summary>A FormIndex carrying just a reference, for data-name lookups relative to it.</summary>
        internal static FormIndex IndexForRef(TreeReference reference) => reference == null ? null : new FormIndex(new int[0], new int[0], reference);

        #endregion

        #region lookups

        public static GroupDef FindGroupByRef(TreeReference reference, FormElementBase root)
        {
            // Returns the first group, in depth-first order, whose bound reference has the same
            // names, ignoring repeat indexes.
            return Descendants(root).OfType<GroupDef>().FirstOrDefault(g => g.Bind?.TreeRef != null && g.Bind.TreeRef.EqualNames(reference));
        }

        /// <summary>The question bound to reference, multiplicities ignored; for a section, table or gallery group its question.</summary>
        public static QuestionDef FindQuestionByRef(TreeReference reference, FormElementBase root, bool namesOnly = false)
        {
            // Matches in depth-first order, and the first bound element with equal names decides.
            // A matching group without a section question is passed over.
            if (reference == null)
                return null;
            foreach (var e in Descendants(root))
            {
                if (e.Bind?.TreeRef == null || !e.Bind.TreeRef.EqualNames(reference))
                    continue;
                if (e is QuestionDef q)
                    return q;
                if (e is GroupDef g && g.SectionQuestion != null)
                    return g.SectionQuestion;
            }
            return null;
        }

        internal static IEnumerable<FormElementBase> Descendants(FormElementBase root)
        {
            // Lazy and depth-first. Each element is yielded before its children.
            if (root?.Children == null)
                yield break;
            foreach (var c in root.Children)
            {
                yield return c;
                foreach (var d in Descendants(c))
                    yield return d;
            }
        }

        #endregion

        #region data sources

        /// <summary>
        /// Puts the current field values into the filters of owner's data source and has the
        /// fields they read raise Filter on owner when they change. True when a filter applies.
        /// </summary>
        public bool InitializeDataSourceFilters(TreeElement owner, List<RowFormula> filters, IDataSource dataSource, object context)
        {
            // A missing owner or no filters means no filtering.
            if (owner == null || filters == null || filters.Count == 0)
                return false;
            var ownerRef = owner.GetRef();
            var index = IndexForRef(ownerRef);
            foreach (var filter in filters)
            {
                // InUse is reset on each call and set again only for filters that apply now.
                filter.InUse = false;
                if (!string.IsNullOrEmpty(filter.Formula))
                {
                    // The formula and its variables are parsed on the first call only. Later calls
                    // reuse them and just refresh the values.
                    if (filter.FormulaFieldVars == null)
                        filter.InitFormulaAndVars(FormulaPlaceholderType.This, dataSource?.GetHeaderConfigs());
                    filter.SetEvalContext(new EvaluationContext(exprEvalContext, ownerRef));
                    filter.SetFormInstance(_instance);
                    // Copied to a list because values are assigned while looping. A missing answer
                    // becomes empty text, and Prepare runs once every variable is set.
                    foreach (var name in filter.FormulaFieldVars.Keys.ToList())
                    {
                        Observe(owner, name, ownerRef);
                        var answer = _instance.GetAnswerForDataName(name, index);
                        filter.FormulaFieldVars[name] = answer == null ? string.Empty : XFormAnswerDataSerializer.SerializeAnswerData(answer);
                    }
                    filter.Prepare();
                    filter.InUse = true;
                }
                else if (!string.IsNullOrEmpty(filter.DataName))
                {
                    var name = FormulaUtils.EnsureDataName(filter.DataName);
                    Observe(owner, name, ownerRef);
                    var answer = _instance.GetAnswerForDataName(name, index);
                    // The previous value is kept so that a change of the watched field can be
                    // detected.
                    filter.PrevDataValue = filter.DataValue;
                    filter.DataValue = answer == null ? null : XFormAnswerDataSerializer.SerializeAnswerData(answer);
                    filter.InUse = true;
                }
                else
                    filter.InUse = !string.IsNullOrEmpty(filter.DataValue) || filter.DataValues?.Count > 0;
            }
            return filters.Any(f => f.InUse);
        }

        private void Observe(TreeElement owner, string dataName, TreeReference ownerRef)
        {
            // The field is looked up relative to the owner. A missing field, the owner itself, or
            // a pair already observed is skipped.
            var field = _instance.FindByDataName(dataName, ownerRef);
            if (field == null || field == owner || !_filterObservers.Add((field, owner)))
                return;
            field.RegisterStateObserver(new FilterObserver(owner));
        }

        /// <summary>Raises Filter on a list field when a field its filters read changes value.</summary>
        private class FilterObserver : IFormElementStateListener
        {
            private readonly TreeElement _owner;

            public FilterObserver(TreeElement owner) { _owner = owner; }

            public void FormElementStateChanged(FormElementBase question, FormElementStateChange changeFlag) { }

            public void FormElementStateChanged(TreeElement question, FormElementStateChange changeFlag)
            {
                // Only data changes are passed on, as a Filter change on the owner.
                if (changeFlag == FormElementStateChange.Data)
                    _owner.AlertStateObservers(FormElementStateChange.Filter);
            }
        }

        #endregion

        #region repeats

        /// <summary>Adds an instance of the repeat named name under parent, made from its template.</summary>
        internal TreeElement CreateRepeatInstance(TreeElement parent, string name)
        {
            var template = parent.GetChild(name, TreeReference.IndexTemplate);
            // A repeat without a template cannot grow, so this throws InvalidOperationException.
            if (template == null)
                throw new InvalidOperationException("No template for repeat " + name);
            var instance = template.DeepCopy(false);
            // The copy takes the parent's next multiplicity for that name before being added.
            instance.Multiplicity = parent.GetChildMultiplicity(name);
            parent.AddChild(instance);
            return instance;
        }

        /// <summary>
        /// Adds one gallery row per file: its image question answered with the file name and, when
        /// given, the caption field with captionText. Returns file name to image node reference.
        /// </summary>
        public Dictionary<string, TreeReference> PopulateGallery(FormEntryPrompt galleryPrompt, List<string> fileNames, string captionDataName = null, string captionText = null)
        {
            var result = new Dictionary<string, TreeReference>();
            // The row repeat comes from the prompt's table index. Rows are added under the parent
            // of the prompt's tree element.
            var repeat = GetChild(galleryPrompt.TableIndex) as GroupDef;
            var parent = galleryPrompt.mTreeElement?.Parent;
            if (repeat == null || parent == null || fileNames == null)
                return result;
            var name = repeat.Bind.TreeRef.GetNameLast();
            // Takes the first image-choose question found anywhere inside the repeat.
            var image = Descendants(repeat).OfType<QuestionDef>().FirstOrDefault(q => q.ControlType == Constants.CONTROL_IMAGE_CHOOSE);
            var changed = new List<TreeReference>();
            // Adds one row per file, duplicates included. A repeated file name keeps only its last
            // node reference in the result.
            foreach (var file in fileNames)
            {
                var row = CreateRepeatInstance(parent, name);
                if (image != null)
                {
                    var node = FindNode(row, image.Bind.TreeRef.GetNameLast());
                    if (node != null)
                    {
                        // Values are set quietly and collected, so dependants run once after all
                        // rows are added.
                        changed.AddRange(SetValueQuiet(node, new StringData(file)));
                        result[file] = node.GetRef();
                    }
                }
                if (!string.IsNullOrEmpty(captionDataName))
                {
                    var caption = FindNode(row, captionDataName);
                    if (caption != null)
                        changed.AddRange(SetValueQuiet(caption, NewAnswer(caption.DataType, captionText)));
                }
            }
            // Recomputes everything for the new rows first, then propagates the collected changes.
            RepeatsChanged();
            Propagate(changed);
            return result;
        }

        private static TreeElement FindNode(TreeElement root, string name)
        {
            // Depth-first search that skips templates and returns the first node with that name.
            for (int i = 0; i < root.GetNumChildren(); i++)
            {
                var c = root.GetChildAt(i);
                if (c.IsTemplate)
                    continue;
                if (c.Name == name)
                    return c;
                var d = FindNode(c, name);
                if (d != null)
                    return d;
            }
            return null;
        }

        #endregion
    }
}

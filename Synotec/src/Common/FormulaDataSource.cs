/*
 * Supplies select-question choices computed from XPath formula columns evaluated against the live
 * form instance. Callers add columns, register the owning formula question and any target
 * questions, then call Initialize. Initialize resolves the owner's tree element, registers each
 * column as a ColumnTriggerable on the FormDef, builds the owner's choices from the column results
 * and hands them to the targets. When a column result changes, its triggerable raises a Filter
 * change on the owner element. This listener then schedules OnRefresh, if a worker was supplied;
 * OnRefresh rebuilds the choices, bumps ChoicesVersion and alerts each target element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Instance;
using NRosa.Model.Xform;
using NRosa.Xform.Util;
using NRosa.Xpath;
using NRosa.Xpath.Expr;
using NRosa.Xpath.Parser;

using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;

namespace Synotec.Common
{
    public class FormulaDataSource : IDataSource, IFormElementStateListener
    {
        /// <summary>
        /// The fixed first 24 characters of a formula data source GUID. ToFormulaDataSourceId
        /// appends a 12-digit group to it, and both IsFormulaDataSourceId overloads test for it.
        /// </summary>
        private const string ID_PREAMBLE = "10000000-0000-0000-0000-";
        private const int REFRESH_DELAY_MS = 100;

        #region Private variables

        private FormDef _formDef;
        private IScheduler _refreshScheduler;
        /// <summary>
        /// The question whose own data source is this one. Its Choices list is what this source
        /// exposes, and Initialize throws if no owner was registered.
        /// </summary>
        private QuestionDef _owner;
        private TreeElement _ownerTreeElement;

        /// <summary>
        /// Questions that consume this source's choices. OnRefresh alerts them but does not assign
        /// them a new list.
        /// </summary>
        private List<QuestionDef> _targets;

        #endregion

        #region IDataSource properties

        public Guid Id { get; set; }

        /// <summary>
        /// Reads the owner question's list, so RegisterQuestion must have set an owner first.
        /// OnRefresh replaces that list rather than changing it in place.
        /// </summary>
        public List<SelectChoice> Choices
        {
            get
            {
                return _owner.Choices;
            }
        }

        public List<RowSortOrder> SortOrder { get; private set; }

        public List<int> LoadedColumnIndexes { get; set; }

        public List<SelectChoice> FilterChoices(List<RowFormula> filters, List<string> alwaysShowValues, int valueColumn, HashSet<string> previousAnswersToFilter)
        {
            // Assume loadedData contains all data available.
            return Choices.FilterAndDistinct(filters, _headers, alwaysShowValues, valueColumn, previousAnswersToFilter, null, convertStringCols: valueColumn == 0);
        }

        /// <summary>
        /// Only the Title position has text, taken from the row's DisplayColumn; every other
        /// position gives an empty string.
        /// </summary>
        public string GetTextForDisplayAt(RowData item, RowDisplayPosition displayAt)
        {
            if (displayAt != RowDisplayPosition.Title)
                return string.Empty;

            return item.CellString(item.DisplayColumn);
        }

        private List<HeaderConfig> _headers;
        public List<HeaderConfig> GetHeaderConfigs()
        {
            return _headers;
        }

        /// <summary>
        /// Derived from the owner's tree element name, so it is empty until Initialize has run;
        /// assignments are ignored.
        /// </summary>
        public string ExternalId
        {
            get
            {
                return _ownerTreeElement?.Name ?? string.Empty;
            }
            set { }
        }

        #endregion

        /// <summary>
        /// Reset to 0 by Initialize and incremented on each OnRefresh, so a reader can tell whether
        /// the owner's choice list has been rebuilt since it last looked.
        /// </summary>
        public int ChoicesVersion { get; private set; }

        #region Initialization

        private List<FormulaColumnDefinition> _columnDefinitions;

        public FormulaDataSource(Guid id, FormDef formDef)
        {
            Id = id;
            _formDef = formDef;
            _targets = new List<QuestionDef>();
            _columnDefinitions = new List<FormulaColumnDefinition>();
            _headers = new List<HeaderConfig>();
        }

        /// <summary>
        /// Resolves the owner element first, because GetChoicesFromColumnResults passes it to the
        /// filter setup and ExternalId reads its name. Headers are appended, so Initialize is meant
        /// to run once; a column added afterwards gets neither a header nor a triggerable.
        /// </summary>
        public void Initialize(IWorker worker)
        {
            if (_owner == null)
            {
                throw new InvalidOperationException("Formula data source with no owner defined");
            }
            _ownerTreeElement = _formDef.Instance.GetElementForRef(_owner.Bind.TreeRef);
            _ownerTreeElement.RegisterStateObserver(this);

            LoadedColumnIndexes = Enumerable.Range(0, _columnDefinitions.Count).ToList();
            foreach (FormulaColumnDefinition column in _columnDefinitions)
            {
                _headers.Add(column.ToHeaderConfig());
                column.InitializeAndAddTriggerable(_formDef, _owner.Bind);
            }

            _owner.Choices = GetChoicesFromColumnResults();
            ChoicesVersion = 0;
            // A target whose value column is 0 and that uses the data source's display column
            // shares that source's list object. Any other target gets a copy re-indexed for its
            // own value and display columns. RegisterQuestion has already checked that the
            // target's source carries this Id.
            foreach (QuestionDef target in _targets)
            {
                target.Choices = (target.ValueColumn != 0 || !target.UseDSDisplayCol)
                    ? SelectChoice.CopyListWithNewIndices(target.DataSource.Choices, target.ValueColumn, target.DisplayColumn, target.UseDSDisplayCol)
                    : target.DataSource.Choices;
            }

            // With a null worker there is no scheduler, so change notifications are dropped and
            // the choices stay as first built.
            _refreshScheduler = worker != null ? worker.GetScheduler(OnRefresh, REFRESH_DELAY_MS) : null;
        }

        /// <summary>
        /// Throws unless the question already points at a data source with this Id. A formula
        /// question becomes the owner, and a second one replaces the first. Any other question is
        /// added as a target, without a duplicate check.
        /// </summary>
        public void RegisterQuestion(QuestionDef qDef)
        {
            if (qDef.DataSource == null || qDef.DataSource.Id != Id)
            {
                throw new InvalidOperationException("Attempting to register question on wrong data source");
            }
            if (qDef.IsFormulaDataSource && qDef.DataSource.Id == Id)
            {
                _owner = qDef;
                return;
            }

            _targets.Add(qDef);
        }

        /// <summary>
        /// Only stores the column; its position fixes the column index in each choice's Data and in
        /// the headers.
        /// </summary>
        public void AddColumn(string name, string formula)
        {
            _columnDefinitions.Add(new FormulaColumnDefinition() { Name = name, Expression = formula });
        }

        #endregion

        #region Refresh Handling

        /// <summary>
        /// Runs from the scheduler after a column change. It rebuilds the owner's choices first,
        /// then re-runs triggerables that depend on the owner's reference. Last, it alerts every
        /// expanded instance of each target: table-appearance targets with CalcBound, the others
        /// with All.
        /// </summary>
        private void OnRefresh()
        {
            _owner.Choices = GetChoicesFromColumnResults();
            ChoicesVersion++;

            _formDef.TriggerTriggerables(_owner.Bind.TreeRef);

            foreach (QuestionDef qdef in _targets)
            {
                List<TreeReference> refs = _formDef.Instance.ExpandReference(qdef.Bind.TreeRef);
                bool isTable = qdef.AppearanceAttr == "table";
                foreach (TreeReference r in refs)
                {
                    TreeElement el = _formDef.Instance.ResolveReference(r);
                    el.AlertStateObservers(isTable ? FormElementStateChange.CalcBound : FormElementStateChange.All);
                }
            }
        }

        private List<SelectChoice> GetChoicesFromColumnResults()
        {
            // init results.
            List<string[]> colResults = _columnDefinitions.Select(c => c.GetRowValues()).ToList();

            // The longest column sets the row count, and shorter columns leave empty strings. E.g.
            // results ["a","b","c"] and ["x"] give rows [a,x], [b,""], [c,""] with Index 0 to 2.
            // Max needs a non-empty sequence, so at least one column must exist.
            int rowCount = colResults.Max(c => c.Length);
            List<SelectChoice> choices = new List<SelectChoice>(rowCount);
            for (int rowIdx = 0; rowIdx < rowCount; rowIdx++)
            {
                SelectChoice choice = new SelectChoice()
                {
                    Index = rowIdx,
                    Data = Enumerable.Range(0, _columnDefinitions.Count).Select(i => string.Empty).ToList(),
                };
                for (int colIdx = 0; colIdx < _columnDefinitions.Count; colIdx++)
                {
                    if (rowIdx >= colResults[colIdx].Length)
                    {
                        // preserve empty data for this row
                        continue;
                    }

                    choice.Data[colIdx] = colResults[colIdx][rowIdx];
                }
                choices.Add(choice);
            }

            // apply filtering
            if (_formDef.InitializeDataSourceFilters(_ownerTreeElement, _owner.DataSourceFilters, this, null))
            {
                // Reached only when InitializeDataSourceFilters returns true; otherwise the rows
                // come back unfiltered.
                choices = choices.FilterAndDistinct(_owner.DataSourceFilters, _headers);
            }

            return choices;
        }

        /// <summary>
        /// One formula column: a header name plus an XPath expression whose string result, split by
        /// the answer delimiter, gives that column's cell for each row.
        /// </summary>
        private class FormulaColumnDefinition
        {
            public string Name { get; set; }
            public string Expression { get; set; }
            public ColumnTriggerable Triggerable { get; private set; }

            public string[] GetRowValues()
            {
                // A column without a triggerable, such as one with an empty expression,
                // contributes zero rows.
                return Triggerable?.RowValues ?? new string[0];
            }

            /// <summary>
            /// An empty expression leaves Triggerable null. Otherwise the expression is evaluated
            /// once now, in the context of the owner's tree reference, to seed the row values, and
            /// is then registered with the form. A syntax error is rethrown as the form engine's
            /// exception, carrying the reference and the expression.
            /// </summary>
            public void InitializeAndAddTriggerable(FormDef formDef, XPathReference contextRef)
            {
                try
                {
                    if (!Expression.HasValue())
                    {
                        return;
                    }
                    var expr = new XPathConditional(Expression);
                    var initValue = expr.EvalRaw(formDef.Instance, new EvaluationContext(formDef.exprEvalContext, contextRef.TreeRef));
                    // The cast uses "as", so Triggerable is null if AddTriggerable returns
                    // anything other than a ColumnTriggerable.
                    Triggerable = formDef.AddTriggerable(new ColumnTriggerable(expr, contextRef.TreeRef, initValue)) as ColumnTriggerable;
                }
                catch (XPathSyntaxException)
                {
                    throw XFormUtils.GetCleanFormEngineException(contextRef, Expression, true);
                }
            }

            public HeaderConfig ToHeaderConfig()
            {
                return new HeaderConfig()
                {
                    Name = Name,
                    DataType = ItemDataType.String,
                    DisplayAt = RowDisplayPosition.Title,  // just take the first column for the row display
                };
            }

            /// <summary>
            /// Holds the latest split result of one column expression and, when it changes, raises
            /// a Filter change on its context element.
            /// </summary>
            public class ColumnTriggerable : Triggerable
            {
                public string[] RowValues { get; private set; } = new string[0];

                private string _currentResult = string.Empty;

                public ColumnTriggerable(XPathConditional expr, TreeReference dsFieldRef, object initialResult)
                    : base(expr, dsFieldRef)
                {
                    SetResult(initialResult);
                    AddTarget(dsFieldRef); // add self to targets to trigger refreshes.
                }

                protected internal override void Apply(TreeReference refvar, object result, FormInstance instance, FormDef f)
                {
                    // Only a real change of result alerts the element. On the owner element, the
                    // Filter flag is the one the data source's listener reacts to.
                    if (SetResult(result))
                    {
                        // reset of the answer by the func parser does not trigger the binding node apparently
                        // so manually set that the values has been created/changed
                        var treeEl = instance.ResolveReference(refvar);
                        treeEl.AlertStateObservers(FormElementStateChange.Filter);
                    }
                }

                /// <summary>
                /// Returns true only when the row values change. E.g. a result whose string is "a",
                /// delimiter, "b" gives RowValues ["a","b"], and the same string again returns
                /// false. An empty string means zero rows; if there were already none, it returns
                /// false without recording the string.
                /// </summary>
                public bool SetResult(object result)
                {
                    string strResult = XPathFuncExpr.ToString(result, true);
                    if (_currentResult == strResult)
                    {
                        return false;
                    }

                    string[] languages = strResult.Length == 0 ? new string[0] : strResult.Split(XFormAnswerDataSerializer.Delimiter);

                    if (languages.Length == 0 && RowValues.Length == 0)
                    {
                        return false; // no change. this accounts for refresh-twice-per-refresh triggerables from choice data source.
                    }

                    RowValues = languages;
                    _currentResult = strResult;

                    return true;
                }

                public override bool CanCascade()
                {
                    return false;
                }

                protected internal override object Eval(FormInstance instance, EvaluationContext ec)
                {
                    return expr.EvalRaw(instance, ec);
                }

                /// <summary>
                /// Equal only to another ColumnTriggerable whose context reference is non-null and
                /// equal to this one's, and only if the base comparison also holds.
                /// </summary>
                public override bool Equals(Object o)
                {
                    return (o is ColumnTriggerable tcond)
                        && contextRef != null
                        && tcond.contextRef != null
                        && contextRef.Equals(tcond.contextRef)
                        && base.Equals(o);
                }
            }
        }

        #endregion

        #region Utility Methods

        public static bool IsFormulaDataSourceId(Guid dsId)
        {
            return dsId.ToString().StartsWith(ID_PREAMBLE);
        }

        /// <summary>
        /// Also rejects null or empty input, and any prefix match that does not parse as a GUID.
        /// </summary>
        public static bool IsFormulaDataSourceId(string slistid)
        {
            return slistid.HasValue() && slistid.StartsWith(ID_PREAMBLE) && Guid.TryParse(slistid, out Guid _);
        }

        /// <summary>
        /// Pads the number into the 12-digit last GUID group: 42 becomes
        /// 10000000-0000-0000-0000-000000000042. Negative numbers are rejected.
        /// </summary>
        public static Guid ToFormulaDataSourceId(int intId)
        {
            if (intId < 0)
            {
                throw new ArgumentException($"FormulaDataSource id cannot be negative", nameof(intId));
            }
            if (intId.ToString().Length > 12)
            {
                throw new ArgumentException($"FormulaDataSource id cannot be longer than 12 characters", nameof(intId));
            }
            return Guid.Parse(ID_PREAMBLE + intId.ToString().PadLeft(12, '0'));
        }

        #endregion

        #region IFormElementStateListener handling

        /// <summary>
        /// A refresh is scheduled for a Filter change on the owner element, or for a CalcBound
        /// change on any other element that reports to this listener; all other notifications are
        /// ignored. With no scheduler nothing happens.
        /// </summary>
        void IFormElementStateListener.FormElementStateChanged(TreeElement question, FormElementStateChange changeFlag)
        {
            if (ReferenceEquals(_ownerTreeElement, question))
            {
                if (changeFlag == FormElementStateChange.Filter)
                {
                    _refreshScheduler?.Schedule();
                }
            }
            else if (changeFlag == FormElementStateChange.CalcBound)
            {
                _refreshScheduler?.Schedule();
            }
        }

        /// <summary>
        /// Notifications about form elements, as opposed to tree elements, are ignored.
        /// </summary>
        void IFormElementStateListener.FormElementStateChanged(FormElementBase question, FormElementStateChange changeFlag) { }

        #endregion

        #region IDataSource pass-through members that do nothing

        string IDataSource.GetDateFormat()
        {
            return null;
        }

        string IDataSource.Name { get; set; }
        DateTime IDataSource.LastUpdated { get; set; }
        /// <summary>
        /// Headers passed here are discarded; this source's headers come only from its formula
        /// columns, built in Initialize.
        /// </summary>
        void IDataSource.SetHeaderConfigs(List<HeaderConfig> headers) { }
        InteractionType IDataSource.Interaction { get; set; }
        string IDataSource.InteractTarget { get; set; }
        int IDataSource.InteractColumn { get; set; }

        ScreenDesignInteraction IDataSource.GetInteractionForRow(RowData item)
        {
            return null;
        }

        #endregion
    }
}

/*
 * Implements the data-source aggregate functions of an XPath function expression.
 * EvalDataSourceFunction reads the call's arguments, loads headers and rows through
 * LoadDataSourceRows, and turns each filter argument into an expression once with
 * PrepareRowFilter. RowMatches then tests every row against those filters by building a throwaway
 * row node and typed $thisN variables. The kept cells of one column are returned as a count, first
 * or last value, or a numeric sum, minimum, maximum or average.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using Synotec.Common;
using Synotec.Mobile.Models;

namespace NRosa.Xpath.Expr
{
    public partial class XPathFuncExpr
    {
        /// <summary>
        /// Matches {{[N]}}, {{this[N]}}, $[N] and $this[N] in any letter case, with N in group 1 or
        /// 2, so "{{[2]}} = 'x'" becomes "$this2 = 'x'".
        /// </summary>
        private static readonly Regex RowColumnRegex = new Regex(@"\{\{(?:this)?\[(\d+)\]\}\}|\$(?:this)?\[(\d+)\]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Runs after the index rewrite, so any remaining {{name}} becomes a variable; "{{ City }}"
        /// becomes "$City".
        /// </summary>
        private static readonly Regex RowNameRegex = new Regex(@"\{\{(.+?)\}\}", RegexOptions.Compiled);

        /// <summary>
        /// Headers and rows of a data source given by id or external id (null when unknown).
        /// Reads the app's stored data sources unless replaced.
        /// </summary>

        private static Tuple<List<HeaderConfig>, List<RowData>> LoadDataSourceRows(string idOrExternalId)
        {
            // A string that is not a Guid, or a Guid with no match, is looked up as an external
            // id.
            var ds = (Guid.TryParse(idOrExternalId, out Guid id) ? DataSource.Get(id) : null) ?? DataSource.GetByExternalId(idOrExternalId);
            if (ds == null)
                return null;
            var rows = AppDataSource.IsAppType(ds.Id) ? AppDataSourceFactory.GetRowsFor(ds) : ds.Rows;
            // Null headers or rows become empty lists, so callers need no null checks.
            return Tuple.Create(ds.Headers ?? new List<HeaderConfig>(), rows ?? new List<RowData>());
        }

        /// <summary>
        /// DSxxx(source [, column [, value when no row matches [, filter...]]]): source is a data-source
        /// id or external id, column a header name or index, each filter a formula evaluated per row
        /// in which the row's cells are child nodes named by their headers and $thisN / {{[N]}} is cell N.
        /// </summary>
        private object EvalDataSourceFunction(XPathContext c, string function)
        {
            CheckArgs(1, Any);
            var source = Str(c, 0);
            var data = LoadDataSourceRows(source) ?? throw new XPathException("Unknown data source: " + source);
            var headers = data.Item1;
            int column = -1;
            if (_args.Length > 1)
            {
                var col = Str(c, 1);
                // A header name is matched case-insensitively first; failing that, a numeric
                // string is taken as the column index.
                column = headers.FindIndex(h => string.Equals(h.Name, col, StringComparison.OrdinalIgnoreCase));
                if (column < 0 && col.Length > 0 && !int.TryParse(col, NumberStyles.Integer, CultureInfo.InvariantCulture, out column))
                    throw new XPathException("Unknown column '" + col + "' of data source " + source);
            }
            object fallback = _args.Length > 2 ? XPathValues.Unpack(Arg(c, 2)) : null;
            // Filters start at the fourth argument and are parsed once, before the rows are
            // scanned.
            var filters = Enumerable.Range(3, Math.Max(0, _args.Length - 3)).Select(i => PrepareRowFilter(Str(c, i))).ToList();
            // With no filters, every row is kept.
            var rows = data.Item2.Where(r => filters.All(f => RowMatches(c, f, r, headers))).ToList();
            // Without a column, cell 0 of every row is used and empties are kept. With a column,
            // empty cells are dropped, so cells "", "5" and "7" give ["5", "7"].
            var cells = column < 0 ? rows.Select(r => r.CellString(0)).ToList() : rows.Select(r => r.CellString(column)).Where(v => !string.IsNullOrEmpty(v)).ToList();
            switch (function)
            {
                case "dscount": return (double)cells.Count;
                case "dsfirst": return cells.Count > 0 ? cells[0] : fallback ?? string.Empty;
                case "dslast": return cells.Count > 0 ? cells[cells.Count - 1] : fallback ?? string.Empty;
            }
            // Non-numeric cells are skipped: "5", "abc" and "7" give [5, 7], so dssum returns 12
            // and the average is 6.
            var nums = cells.Select(v => XPathValues.ToNumber(v)).Where(d => !double.IsNaN(d)).ToList();
            if (function == "dssum")
                return nums.Count > 0 ? nums.Sum() : fallback ?? 0d;
            if (nums.Count == 0)
                return fallback ?? double.NaN;
            // Any function name other than dsmin or dsmax falls through to the average.
            return function == "dsmin" ? nums.Min() : function == "dsmax" ? nums.Max() : nums.Average();
        }

        private static XPathExpression PrepareRowFilter(string filter)
        {
            filter = RowColumnRegex.Replace(filter, m => "$this" + (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value));
            filter = RowNameRegex.Replace(filter, m => "$" + m.Groups[1].Value.Trim());
            try
            {
                return Parser.XPathParser.Parse(filter);
            }
            catch (Parser.XPathSyntaxException e)
            {
                throw new XPathException("Invalid data source filter '" + filter + "': " + e.Message);
            }
        }

        private static bool RowMatches(XPathContext c, XPathExpression filter, RowData row, List<HeaderConfig> headers)
        {
            // The row node becomes the context, so relative paths in a filter resolve to its
            // header-named children.
            var rowNode = new TreeElement("row");
            var ec = new EvaluationContext(c.Ec, rowNode.GetRef());
            // Cells beyond the headers are typed String and are reachable only as $thisN.
            int count = Math.Max(headers.Count, row.Data?.Count ?? 0);
            for (int i = 0; i < count; i++)
            {
                var cell = row.CellString(i) ?? string.Empty;
                var type = i < headers.Count ? headers[i].DataType : ItemDataType.String;
                ec.SetVariableTyped("this" + i, cell, type, null);
                if (i < headers.Count && !string.IsNullOrEmpty(headers[i].Name))
                {
                    // The typed value read back decides whether the child node holds a decimal, a
                    // date-time or the raw string.
                    ec.TryGetVariable("this" + i, out object typed);
                    var child = new TreeElement(headers[i].Name);
                    child.SetValue(typed is double d ? new DecimalData(d) : typed is DateTime dt ? new DateTimeData(dt) : new StringData(cell));
                    rowNode.AddChild(child);
                }
            }
            return XPathValues.ToBoolean(filter.Eval(new FormInstance(rowNode), ec));
        }
    }
}

/*
 * Defines row filtering for data sources: sort-order records, short filter-type codes with display
 * names, and RowFormula, which decides whether a row passes. A RowFormula with a Formula evaluates
 * it with the row's cells bound as typed variables. Otherwise it compares one header's cell
 * against DataValue, or against any of DataValues, using the FilterType code. GetColourForRow uses
 * the same evaluation context to pick a header's display colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NRosa.Model.Xform;
using NRosa.Core;
using NRosa.Core.Model;
using NRosa.Core.Model.Instance;
using NRosa.Data;
using NRosa.Xform.Util;

using Newtonsoft.Json;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;

namespace Synotec.Common
{
    public class RowSortOrder
    {
        public RowSortType Type { get; set; }
        public int Header { get; set; }
    }

    public static class RowFilterType
    {
        /// <summary>
        /// Short codes stored in RowFormula.FilterType and matched as exact strings in IsTrueFor;
        /// an unrecognised code makes a plain comparison false.
        /// </summary>
        public const string EQUALS = "eq";
        public const string NOT_EQUALS = "ne";
        public const string LESS_THAN = "lt";
        public const string LESS_THEN_EQUAL = "lte";
        public const string GREATER_THAN = "gt";
        public const string GREATER_THAN_EQUAL = "gte";
        public const string CONTAINS = "cn";
        public const string NOT_CONTAINS = "ncn";
        public const string IN = "in";
        public const string NOT_IN = "nin";
        public const string STARTS_WITH = "sw";
        public const string REGEX = "re";

        public static Dictionary<string, string> DisplayNames { get; private set; }
        static RowFilterType()
        {
            DisplayNames = new Dictionary<string, string>()
            {
                { EQUALS, "equals" },
                { NOT_EQUALS, "does not equal" },
                { LESS_THAN, "less than" },
                { LESS_THEN_EQUAL, "less or equal" },
                { GREATER_THAN, "greater than" },
                { GREATER_THAN_EQUAL, "greater or equal" },
                { CONTAINS, "contains" },
                { NOT_CONTAINS, "does not contain" },
                { IN, "in list" },
                { NOT_IN, "not in list" },
                { STARTS_WITH, "starts with" },
                { REGEX, "matches expression" },
            };
        }
    }

    public class RowFormula : FormulaExpr
    {
        public RowFormula()
            : base()
        {
            HeaderType = ItemDataType.String;
        }

        public RowFormula(string formula, FormulaPlaceholderType fpType, List<HeaderConfig> headers = null)
            : base()
        {
            HeaderType = ItemDataType.String;
            Formula = formula;
            InitFormulaAndVars(fpType, headers);
        }

        /// <summary>
        /// Index of both the cell and the HeaderConfig that plain comparisons read.
        /// </summary>
        public int Header { get; set; }

        /// <summary>
        /// Picks text or numeric comparison: for DateTime and Number headers, eq and ne go through
        /// numeric parsing instead of string equality.
        /// </summary>
        public ItemDataType HeaderType { get; set; }

        public string FilterType { get; set; }
        public string DataName { get; set; }
        public string DataValue { get; set; }
        public string PrevDataValue { get; set; }
        public bool InUse { get; set; }
        public string HeaderName { get; set; }
        public List<string> DataValues { get; set; }

        public override void Prepare()
        {
            base.Prepare();
            EvalContext.RefreshGlobalValues();
        }

        /// <summary>
        /// A non-empty Formula takes priority, and the plain comparison fields are then ignored.
        /// </summary>
        public bool IsTrue(RowData item, List<HeaderConfig> headers, string dateFormat = null)
        {
            if (!string.IsNullOrEmpty(Formula))
                return IsTrueForFormula(item, headers, dateFormat);

            // assume one of these is set at all times
            string left = item.CellString(Header).ToLowerSafe();

            // The cell was lowercased, and IsTrueFor lowercases the data value too, so text tests
            // ignore case. A non-empty DataValue, or a null DataValues, gives one comparison.
            // Otherwise the row passes if any of DataValues matches, and an empty list fails every
            // row.
            if (!string.IsNullOrEmpty(DataValue) || DataValues == null)
                return IsTrueFor(left, DataValue);

            foreach (var val in DataValues)
            {
                if (IsTrueFor(left, val))
                    return true;
            }

            return false;
        }

        private bool IsTrueFor(string cellValue, string dataValue)
        {
            dataValue = (dataValue ?? string.Empty).ToLowerSafe();

            // For text-like headers, eq and ne are exact string comparisons and return here. For
            // DateTime and Number headers they fall through to the numeric code below.
            if (HeaderType != ItemDataType.DateTime && HeaderType != ItemDataType.Number)
            {
                if (FilterType == RowFilterType.EQUALS)
                {
                    return cellValue == dataValue;
                }
                if (FilterType == RowFilterType.NOT_EQUALS)
                {
                    return cellValue != dataValue;
                }
            }

            // These tests are text operations whatever the header type.
            if (FilterType == RowFilterType.CONTAINS)
            {
                return cellValue.Contains(dataValue);
            }
            if (FilterType == RowFilterType.NOT_CONTAINS)
            {
                return !cellValue.Contains(dataValue);
            }
            if (FilterType == RowFilterType.STARTS_WITH)
            {
                return cellValue.StartsWith(dataValue);
            }
            if (FilterType == RowFilterType.IN)
            {
                // The data value is a list split on commas or pipes, with each item trimmed: "red,
                // blue|green" lets a "blue" cell through. The cell value itself is not trimmed.
                return dataValue.Split(',', '|').Any(x => x.Trim() == cellValue);
            }
            if (FilterType == RowFilterType.NOT_IN)
            {
                return dataValue.Split(',', '|').All(x => x.Trim() != cellValue);
            }

            if (FilterType == RowFilterType.REGEX)
            {
                // The pattern is the lowercased data value. An invalid pattern throws
                // ArgumentException, which makes the row fail instead of propagating.
                try
                {
                    return Regex.IsMatch(cellValue, dataValue);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            // The fallback arguments act as markers: a cell result of double.MinValue, or a data
            // result of double.MaxValue or double.MinValue, counts as not comparable and fails the
            // row.
            double left = RowData.ValueAsNum(cellValue, HeaderType, double.MinValue);
            if (left == double.MinValue)
            {
                return false;
            }
            double right = RowData.ValueAsNum(dataValue, HeaderType, double.MaxValue);
            if (right == double.MaxValue || right == double.MinValue)
            {
                return false;
            }

            if (FilterType == RowFilterType.EQUALS)
            {
                return left == right;
            }
            if (FilterType == RowFilterType.NOT_EQUALS)
            {
                return left != right;
            }

            if (FilterType == RowFilterType.LESS_THAN)
            {
                return left < right;
            }
            if (FilterType == RowFilterType.LESS_THEN_EQUAL)
            {
                return left <= right;
            }

            if (FilterType == RowFilterType.GREATER_THAN)
            {
                return left > right;
            }
            if (FilterType == RowFilterType.GREATER_THAN_EQUAL)
            {
                return left >= right;
            }

            // An unrecognised filter code fails the row.
            return false;
        }

        /// <summary>
        /// Binds each referenced cell to its formula variable, then evaluates. The header's
        /// DataType drives the typed binding, with String used when the index is past the end of
        /// the header list. An empty DateTime cell is bound as a plain empty string instead of
        /// being converted.
        /// </summary>
        public bool IsTrueForFormula(RowData row, List<HeaderConfig> headers, string dateFormat = null)
        {
            if (FormulaRowVars != null)
            {
                foreach (int i in FormulaRowVars.Keys)
                {
                    string value = row.CellString(i);
                    ItemDataType type = headers.Count > i ? headers[i].DataType : ItemDataType.String;
                    if (type == ItemDataType.DateTime && !value.HasValue())
                    {
                        EvalContext.SetVariable(FormulaRowVars[i], string.Empty);
                        continue;
                    }
                    EvalContext.SetVariableTyped(FormulaRowVars[i], value?.ToString() ?? string.Empty, type, dateFormat);
                }
            }

            return FormulaUtils.EvalExpressionBool(EvalContext, _preppedExpression, false, _formInstance);
        }

        /// <summary>
        /// Returns defaultColor for an out-of-range index or a header with no display rules.
        /// Otherwise it clears the context variables, binds the cell text as "this" and returns the
        /// colour of the first rule whose condition is true, so an earlier rule wins when several
        /// match.
        /// </summary>
        public string GetColourForRow(RowData item, int headerIdx, string defaultColor, List<HeaderConfig> headers)
        {
            if (headerIdx < 0 || headerIdx >= headers.Count)
                return defaultColor;

            var headerConfig = headers[headerIdx];
            if (headerConfig.DisplayRules == null || headerConfig.DisplayRules.Count == 0)
                return defaultColor;

            EvalContext.SetVariables(null);
            EvalContext.SetVariable("this", item.CellString(headerIdx) ?? string.Empty);

            foreach (var rule in headerConfig.DisplayRules)
            {
                if (FormulaUtils.EvalExpressionBool(EvalContext, rule.Condition))
                {
                    return rule.Style.Color;
                }
            }

            return defaultColor;
        }
    }
}

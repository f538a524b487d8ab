using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Synotec.Common.Utils;

namespace Synotec.Common
{
    /// <summary>
    /// One row of a data source. Rows travel as JSV, so values worked out from the cells are
    /// methods. Two rows are equal when their key (cell 0) is.
    /// </summary>
    public class RowData
    {
        public List<string> Data { get; set; }

        /// <summary>
        /// Position of the row in its source; -1 marks a group header row.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The row's own title column, used when UseDSDisplayCol is false.
        /// </summary>
        public int DisplayColumn { get; set; }

        public bool UseDSDisplayCol { get; set; } = true;

        /// <summary>
        /// Null when the column is outside the row.
        /// </summary>
        public string CellString(int col) => Data != null && col >= 0 && col < Data.Count ? Data[col] : null;

        public string GetValue() => CellString(0);

        public string Value() => GetValue();

        public string GetLabel() => CellString(UseDSDisplayCol ? 0 : DisplayColumn);

        IEnumerable<string> Cells(List<int> onlyInCols) => (onlyInCols ?? Enumerable.Range(0, Data?.Count ?? 0)).Select(CellString).Where(c => c != null);

        /// <summary>
        /// True when the text (any case) starts at a word boundary of one of the columns: the
        /// start of the cell, of a word or of a comma separated value.
        /// </summary>
        public bool MatchesText(string text, List<int> onlyInCols)
        {
            if (!text.HasValue())
                return true;
            foreach (var cell in Cells(onlyInCols))
            {
                for (var i = cell.IndexOf(text, StringComparison.OrdinalIgnoreCase); i >= 0; i = cell.IndexOf(text, i + 1, StringComparison.OrdinalIgnoreCase))
                {
                    if (i == 0 || !char.IsLetterOrDigit(cell[i - 1]))
                        return true;
                }
            }
            return false;
        }

        public bool MatchesRegex(Regex regex, List<int> onlyInCols) => Cells(onlyInCols).Any(regex.IsMatch);

        public List<Match> RegexMatches(Regex regex, List<int> onlyInCols) => Cells(onlyInCols).SelectMany(c => regex.Matches(c)).ToList();

        public GeoPosition ToGeoPosition(int col) => CellString(col).ToGeoPosition();

        /// <summary>
        /// The numeric value of a cell for comparisons: dates as ticks, everything else as an
        /// invariant number; defaultValue when it is neither.
        /// </summary>
        public static double ValueAsNum(string value, ItemDataType type, double defaultValue)
        {
            if (!value.HasValue())
                return defaultValue;
            if (type == ItemDataType.DateTime)
            {
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                    || DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                    return date.Ticks;
                return defaultValue;
            }
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : defaultValue;
        }

        public override bool Equals(object obj) => obj is RowData row && row.GetValue() == GetValue();

        public override int GetHashCode() => GetValue()?.GetHashCode() ?? 0;
    }
}

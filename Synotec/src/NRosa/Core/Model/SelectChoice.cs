using System.Collections.Generic;
using System.Linq;
using Synotec.Common;

namespace NRosa.Core.Model
{
    /// <summary>
    /// A choice of a select. Static items hold [value, label] with display column 1; data-source
    /// choices hold the source row.
    /// </summary>
    public class SelectChoice : RowData
    {
        public SelectChoice() { }

        internal string TextID { get; set; }

        /// <summary>Label in the current language without placeholders evaluated.</summary>
        public string GetRawDisplayText(FormDef form)
        {
            if (TextID != null)
            {
                var text = form?.GetIText(TextID, null);
                if (text != null)
                    return text;
            }
            return CellString(UseDSDisplayCol ? 0 : DisplayColumn);
        }

        /// <summary>Copies the choices with the value taken from valueColumn and the given display column.</summary>
        public static List<SelectChoice> CopyListWithNewIndices(List<SelectChoice> source, int valueColumn, int displayColumn, bool useDSDisplayCol)
        {
            return (source ?? new List<SelectChoice>()).Select((c, i) =>
            {
                var data = c.Data == null ? new List<string>() : new List<string>(c.Data);
                if (valueColumn > 0 && data.Count > 0)
                    data[0] = c.CellString(valueColumn) ?? string.Empty;
                return new SelectChoice { Data = data, Index = i, DisplayColumn = displayColumn, UseDSDisplayCol = useDSDisplayCol, TextID = c.TextID };
            }).ToList();
        }
    }
}

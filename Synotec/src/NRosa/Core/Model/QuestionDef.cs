using System.Collections.Generic;
using Synotec.Common;

namespace NRosa.Core.Model
{
    /// <summary>A question; also the question side of a group shown as a section, table or gallery widget.</summary>
    public class QuestionDef : FormElementBase
    {
        public string AppearanceAttr { get; set; }
        public int ControlType { get; set; }
        public List<SelectChoice> Choices { get; set; }
        public IDataSource DataSource { get; set; }
        public List<RowFormula> DataSourceFilters { get; set; }
        public int DisplayColumn { get; set; }
        public int ValueColumn { get; set; }
        public bool UseDSDisplayCol { get; set; }
        public bool IsFormulaDataSource { get; set; }
        public string AlwaysShowValueAttr { get; set; }

        /// <summary>The group this question stands for (section, table and gallery widgets), else null.</summary>
        internal GroupDef Group { get; set; }
    }
}

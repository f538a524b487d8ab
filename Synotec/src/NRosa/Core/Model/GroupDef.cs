namespace NRosa.Core.Model
{
    /// <summary>A group (page, section, table, gallery) or a repeat.</summary>
    public class GroupDef : FormElementBase
    {
        public bool DontAllowRepeatDelete => GetAttributeValueBool("dontAllowRepeatDelete") || GetAttributeValueBool("noAddRemove");

        internal bool Repeat { get; set; }

        /// <summary>The question a group inside a page is shown as (ControlType CONTROL_GROUP).</summary>
        internal QuestionDef SectionQuestion { get; set; }
    }
}

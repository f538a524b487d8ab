namespace Synotec.Mobile.UI
{
    /// <summary>
    /// The button chosen in an input dialog (null when dismissed) and the text typed into it.
    /// </summary>
    public class OptionSelectedResult
    {
        public DialogOption? Option { get; set; }
        public string Input { get; set; }
    }
}

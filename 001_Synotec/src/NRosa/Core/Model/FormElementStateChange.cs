namespace NRosa.Core.Model
{
    /// <summary>
    /// Which aspect of a form element changed, passed to state listeners.
    /// </summary>
    public enum FormElementStateChange
    {
        Data, Locale, Enabled, Relevant, Required, Invalid, Valid, Filter, QuestionText, HintText, ButtonText, PlaceholderText
    }

    /// <summary>
    /// Notified when a form element changes. One overload takes the form definition element, the
    /// other the instance tree node.
    /// </summary>
    public interface IFormElementStateListener
    {
        void FormElementStateChanged(FormElementBase question, FormElementStateChange changeFlag);
        void FormElementStateChanged(Instance.TreeElement question, FormElementStateChange changeFlag);
    }
}

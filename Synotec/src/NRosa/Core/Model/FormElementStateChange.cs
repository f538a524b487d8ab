/*
 * Change kinds reported to IFormElementStateListener, which has overloads for form elements and
 * tree elements.
 */
namespace NRosa.Core.Model
{
    public enum FormElementStateChange
    {
        None = 0,
        // "the value changed": widgets spell it many ways, all aliases of one value
        Data = 1,
        DataChanged = Data, DataChange = Data, ValueChanged = Data, VALUE_CHANGE = Data, Answer = Data,
        AnswerChanged = Data, AnswerText = Data, Changed = Data, New_QUESTION = Data,
        /// <summary>
        /// Locale follows the aliases at Data + 1, so it is 2, and the rest run sequentially up to
        /// All at 15; they are not bit flags.
        /// </summary>
        Locale, Enabled, Relevant, Required, Invalid, Valid, Filter, QuestionText, HintText, ButtonText, PlaceholderText,
        Datatype, CalcBound, All
    }

    public interface IFormElementStateListener
    {
        void FormElementStateChanged(FormElementBase question, FormElementStateChange changeFlag);
        void FormElementStateChanged(Instance.TreeElement question, FormElementStateChange changeFlag);
    }
}

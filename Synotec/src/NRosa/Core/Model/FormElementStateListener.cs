using NRosa.Core.Model.Instance;

namespace NRosa.Core.Model
{
    /// <summary>
    /// Event handler trigger when an element's state changes.
    /// </summary>
    public abstract class FormElementStateListener
    {
        /// <summary>
        /// Notification that a <see cref="FormElementBase"/>'s state has changed.
        /// </summary>
        public abstract void FormElementStateChanged(FormElementBase question, FormElementStateChange changeFlag);

        /// <summary>
        /// Notification that an <see cref="TreeElement"/>'s state has changed.
        /// </summary>
        public abstract void FormElementStateChanged(TreeElement question, FormElementStateChange changeFlag);
    }
}

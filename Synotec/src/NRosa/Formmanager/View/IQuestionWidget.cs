using NRosa.Core.Model;

namespace NRosa.Formmanager.View
{
    /// <summary>A widget that redraws when the prompt it shows reports a state change.</summary>
    public interface IQuestionWidget
    {
        void RefreshWidget(FormElementStateChange changeFlag);
    }
}

/*
 * Initialised from an evaluation context, a conditional and a form instance.
 */
using NRosa.Core.Model.Instance;
using NRosa.Xpath;

namespace NRosa.Core.Model.Condition.Pivot
{
    public interface ConstraintHint
    {
        void Init(EvaluationContext c, XPathConditional conditional, FormInstance instance);
    }
}

/*
 * Returns a template FormInstance for an integer form ID.
 */
using NRosa.Core.Model.Instance;

namespace NRosa.Core.Model.Instance.Utils
{
    public interface InstanceTemplateManager
    {
        FormInstance GetTemplateInstance(int formID);
    }
}

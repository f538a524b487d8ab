/*
 * Processes a whole FormInstance tree, returning nothing.
 */
using NRosa.Core.Model.Instance;

namespace NRosa.Core.Model.Utils
{
    public interface IInstanceProcessor
    {
        void ProcessInstance(FormInstance tree);
    }
}

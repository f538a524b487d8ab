/*
 * Instance visitor that also visits single TreeElement nodes.
 */
using NRosa.Core.Model.Instance;
using NRosa.Core.Model.Utils;
using NRosa.Xpath.Expressions;

namespace NRosa.Core.Model.Instance.Utils
{
    public interface ITreeVisitor : IInstanceVisitor 
    {
        void Visit(TreeElement element);
    }
}

using NRosa.Core.Api;

namespace NRosa.Model.Xform
{
    /// <summary>
    /// JavaRosa registered its XForms parsers and serializers here. Everything this engine needs
    /// is built in, so registering (before every form load) has nothing left to do.
    /// </summary>
    public class XFormsModule : IModule
    {
        public void RegisterModule() { }
    }
}

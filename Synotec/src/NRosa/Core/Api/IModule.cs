/*
 * A single registration hook, RegisterModule, taking no arguments.
 */
namespace NRosa.Core.Api
{
    public interface IModule
    {
        void RegisterModule();
    }
}

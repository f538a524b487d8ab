/*
 * An interface named State with one parameterless Start method.
 */
namespace NRosa.Core.Api
{
    public interface State 
    {
        void Start();
    }
}

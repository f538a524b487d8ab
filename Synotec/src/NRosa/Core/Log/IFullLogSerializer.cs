/*
 * Turns an array of LogEntry values into a single result of type T.
 */
namespace NRosa.Core.Log
{
    public interface IFullLogSerializer<T>
    {
        T SerializeLogs(LogEntry[] logs);
    }
}

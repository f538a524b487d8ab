/*
 * Disposable holder of a platform context object, with two methods that run an Action on the UI
 * thread.
 */
using System;

namespace Synotec.Mobile.Abstraction
{
    public interface IContext : IDisposable
    {
        object Context { get; }
        void QueueOnUiThread(Action action);
        void InvokeOnUiThread(Action action);
    }
}

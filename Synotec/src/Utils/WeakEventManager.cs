/*
 * Subscribes to an event through a handler that holds the subscriber only by a weak reference, so
 * the event source does not keep it alive. Once the subscriber is collected, the next raised event
 * unsubscribes the handler.
 */
using System;

namespace Synotec.Utils
{
    //Helps avoid memory leaks; see: https://stackoverflow.com/a/13848921
    public static class WeakEventManager
    {

        public static void SetAnyHandler<T, TDelegate, TArgs>(this T subscriber, Func<EventHandler<TArgs>, TDelegate> converter, Action<TDelegate> add, Action<TDelegate> remove, Action<T, TArgs> action)
            where T : class where TDelegate : class where TArgs : EventArgs
        {
            var subsWeakRef = new WeakReference(subscriber);
            TDelegate handler = null;
            // The lambda captures handler so it can remove itself. The action gets the live
            // subscriber as an argument; if the action captured the subscriber itself, the weak
            // reference would not let it be collected.
            handler = converter((sender, args) =>
            {
                if (subsWeakRef.Target is T sub)
                {
                    action(sub, args);
                    return;
                }
                remove(handler);
                handler = null;
            });
            add(handler);
        }
        public static void SetAnyHandler<T, TArgs>(this T subscriber, Action<EventHandler<TArgs>> add, Action<EventHandler<TArgs>> remove, Action<T, TArgs> action) where T : class where TArgs : EventArgs
        {
            SetAnyHandler<T, EventHandler<TArgs>, TArgs>(subscriber, h => h, add, remove, action);
        }
        public static void SetAnyHandler<T>(this T subscriber, Action<EventHandler> add, Action<EventHandler> remove, Action<T, EventArgs> action) where T : class
        {
            // Adapts EventHandler<EventArgs> to the non-generic EventHandler type.
            SetAnyHandler<T, EventHandler, System.EventArgs>(subscriber, h => (o, e) => h(o, e), add, remove, action);
        }

    }

}

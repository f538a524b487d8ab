using System;
using Android.App;
using Synotec.Mobile.Abstraction;

namespace Synotec.Droid.Abstraction
{
    /// <summary>
    /// The platform context of a page: its activity, and the activity's UI thread.
    /// </summary>
    public class ContextDroid : IContext
    {
        Activity _activity;

        public ContextDroid(Activity activity)
        {
            _activity = activity;
        }

        public object Context => _activity;

        /// <summary>
        /// Runs at once on the UI thread, otherwise later on it; nothing runs once disposed.
        /// </summary>
        public void QueueOnUiThread(Action action)
        {
            _activity?.RunOnUiThread(action);
        }

        public void InvokeOnUiThread(Action action) => QueueOnUiThread(action);

        public void Dispose()
        {
            _activity = null;
        }
    }
}

using System.Collections.Generic;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Collects the native updates of the current page (regenerations, property setters, native
    /// calls, layout) made off the UI thread and applies them together in one flush posted to
    /// the UI thread.
    /// </summary>
    public class NativeUIBatcher
    {
        public static NativeUIBatcher Instance { get; } = new NativeUIBatcher();

        public class CallInfo
        {
            public object[] Parameters { get; set; }
            public string Method { get; set; }
        }

        readonly object _lock = new object();
        VPage _page;
        Queue<VLayout> _regens = new Queue<VLayout>();
        Dictionary<VVisualElement, HashSet<string>> _setters = new Dictionary<VVisualElement, HashSet<string>>();
        Dictionary<VVisualElement, List<CallInfo>> _calls = new Dictionary<VVisualElement, List<CallInfo>>();
        bool _layout;
        bool _viewportOnly = true;
        bool _flushPosted, _flushing;
        int _paused;

        /// <summary>
        /// True while a flush runs on the UI thread, so the updates it makes apply directly.
        /// </summary>
        public bool IsCallerOfUIThread { get; private set; }

        /// <summary>
        /// Batches now go to this page; regenerations and layout pending for another page are
        /// dropped, while its setters and calls still reach their own views (a paused page's views
        /// live on, a detached page's ignore them).
        /// </summary>
        public void SetPage(VPage page)
        {
            lock (_lock)
            {
                if (_page == page)
                    return;
                _page = page;
                _regens = new Queue<VLayout>();
                _layout = false;
                _viewportOnly = true;
                ScheduleFlush();
            }
        }

        public void QueueSetter(VVisualElement el, string propName)
        {
            lock (_lock)
            {
                if (!_setters.TryGetValue(el, out var props))
                    _setters[el] = props = new HashSet<string>();
                props.Add(propName);
                ScheduleFlush();
            }
        }

        public void QueueLayout(VVisualElement el, string propName, bool viewportOnly = false)
        {
            lock (_lock)
            {
                _layout = true;
                _viewportOnly &= viewportOnly;
                ScheduleFlush();
            }
        }

        public void QueueCall(VVisualElement el, object[] parameters, string methodName)
        {
            lock (_lock)
            {
                if (!_calls.TryGetValue(el, out var list))
                    _calls[el] = list = new List<CallInfo>();
                list.Add(new CallInfo { Parameters = parameters, Method = methodName });
                ScheduleFlush();
            }
        }

        public void QueueRegen(VLayout layout)
        {
            lock (_lock)
            {
                if (!_regens.Contains(layout))
                    _regens.Enqueue(layout);
                _layout = true;
                _viewportOnly = false;
                ScheduleFlush();
            }
        }

        /// <summary>
        /// Holds back flushes until the matching Resume, so a page can be rebuilt in one batch; off
        /// the UI thread it first waits for a running flush, which reads the tree.
        /// </summary>
        public void Pause()
        {
            lock (_lock)
            {
                while (_flushing && !VUtils.CurrentThreadIsUi)
                    System.Threading.Monitor.Wait(_lock);
                _paused++;
            }
        }

        public void Resume()
        {
            lock (_lock)
            {
                if (_paused > 0)
                    _paused--;
                ScheduleFlush();
            }
        }

        void ScheduleFlush()
        {
            if (_paused > 0 || _flushPosted || _page?.Context == null)
                return;
            if (_regens.Count == 0 && _setters.Count == 0 && _calls.Count == 0 && !_layout)
                return;
            _flushPosted = true;
            _page.Context.QueueOnUiThread(Flush);
        }

        void Flush()
        {
            VPage page;
            Queue<VLayout> regens;
            Dictionary<VVisualElement, HashSet<string>> setters;
            Dictionary<VVisualElement, List<CallInfo>> calls;
            bool layout, viewportOnly;
            lock (_lock)
            {
                _flushPosted = false;
                if (_paused > 0)
                    return;
                page = _page;
                regens = _regens;
                setters = _setters;
                calls = _calls;
                layout = _layout;
                viewportOnly = _viewportOnly;
                _regens = new Queue<VLayout>();
                _setters = new Dictionary<VVisualElement, HashSet<string>>();
                _calls = new Dictionary<VVisualElement, List<CallInfo>>();
                _layout = false;
                _viewportOnly = true;
                if (page == null || page.IsDetaching)
                    return;
                _flushing = true;
            }

            IsCallerOfUIThread = true;
            try
            {
                page.RunRegens(regens);
                page.RunSetters(setters);
                if (layout)
                {
                    page.CalcLayout(viewportOnly);
                    if (page.IsAttached)
                        page.ApplyLayout();
                }
                page.RunNativeCalls(calls);
            }
            finally
            {
                IsCallerOfUIThread = false;
                lock (_lock)
                {
                    _flushing = false;
                    System.Threading.Monitor.PulseAll(_lock);
                }
            }
        }
    }
}

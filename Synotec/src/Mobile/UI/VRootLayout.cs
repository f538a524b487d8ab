using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Synotec.Mobile.Abstraction;

// ReSharper disable once CheckNamespace
namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Base class for any VVisualElement that will be the root of a view tree
    /// </summary>
    public class VRootLayout : VLayout, IFlexRoot
    {
        /// <summary>
        /// On reuse, each named child is matched to an existing native view by the id derived from
        /// its name; unmatched children stay unattached.
        /// </summary>
        public override void Attach(View element, bool isReuse = false)
        {
            if (!isReuse)
            {
                base.Attach(element);
                return;
            }

            var views = DroidUtils.CollectNamedViews(element as ViewGroup);

            // A reused tree with no named views cannot be matched at all, so it is rejected
            // outright.
            if (!views.HasValues())
                throw new Exception("Cannot reuse a native element which does not have named views for VView attachment purposes.");

            // Change flags are reset before attaching, so state carried by the reused views is not
            // replayed as pending changes.
            Children.ResetChangedRecurse();

            foreach (var child in Children.CollectNamedItems())
            {
                var nativeChild = views.FirstOrDefault(v => v.Id == DroidUtils.GetIdFromString(child.Name));

                if (nativeChild != null)
                    child.Attach(nativeChild, isReuse);
            }

            base.Attach(element);
        }

        /// <summary>
        /// Holds an integer that gets baked into native elements when they're created.  Used to verify any staged mutations
        /// are valid for a given native element.
        /// </summary>
        [IgnoreState]
        public int MutationId { get; set; }

        /// <summary>
        /// Reference to the current platform-independent context.
        /// </summary>
        public IContext Context { get; set; }

        /// <summary>
        /// Null for the root itself; non-root layouts use their root's batcher.
        /// </summary>
        public override NativeUIBatcher Batcher 
        {
            get { return RootLayout == this ? null : RootLayout?.Batcher; }
        }

        public BackgroundWorker InputWorker { get; protected set; }

        /// <summary>
        /// Cached on first use; asking before a parent is assigned caches this element as its own
        /// root.
        /// </summary>
        protected override VRootLayout RootLayout
        {
            get
            {
                return _root ?? (_root = Parent != null 
                    ? Parent.Root as VRootLayout 
                    : this);
            }
        }

        /// <summary>
        /// Layout is calculated on the calling thread and only the result is applied on the
        /// interface thread.
        /// </summary>
        protected void CalcAndApplyLayout()
        {
            CalcLayout();

            Context?.QueueOnUiThread(ApplyLayout);
        }

        /// <summary>
        /// Calculate the flex layout of the tree.
        /// </summary>
        public void CalcLayout(bool viewportOnly = false, bool runImmediate = false)
        {
            FlexEngine.Layout(this, viewportOnly);
        }

        /// <summary>
        /// Applies the most recent calculated native layout to all native views in the tree.
        /// </summary>
        public virtual void ApplyLayout()
        {
            VUtils.EnsureOnUiThread();
            
            SetNativeFrame();

            Children?.SetNativeFrameRecurse();
        }

        /// <summary>
        /// The element is dequeued only after regeneration succeeds, so if RegenerateNative throws
        /// it stays at the head of the queue.
        /// </summary>
        public void RunRegens(Queue<VLayout> queue)
        {
            if (IgnoreNativeCalls)
                return;

            VUtils.EnsureOnUiThread();

            var count = queue.Count;

            while (queue.HasValues())
            {
                queue.Peek().RegenerateNative();
                queue.Dequeue();
            }
        }

        /// <summary>
        /// The batch is cleared only after every setter ran; a throwing setter leaves the whole
        /// batch in place.
        /// </summary>
        public void RunSetters(IDictionary<VVisualElement, HashSet<string>> batch)
        {
            VUtils.EnsureOnUiThread();

            foreach (var kvp in batch)
            {   
                foreach (var prop in kvp.Value)
                {   
                    kvp.Key.SetNativeProperty(prop);
                }
            }

            batch.Clear();
        }

        /// <summary>
        /// Calls run in list order per element; the batch is emptied afterwards and kept if a call
        /// throws.
        /// </summary>
        public void RunNativeCalls(IDictionary<VVisualElement, List<NativeUIBatcher.CallInfo>> batch)
        {
            VUtils.EnsureOnUiThread();

            foreach (var kvp in batch)
            {
                foreach (var info in kvp.Value)
                {
                    kvp.Key.InvokeNative(info.Parameters, info.Method);
                }
            }

            batch.Clear();
        }

        public override void OnDetach()
        {
            base.OnDetach();

            Context = null;
        }
    }
}

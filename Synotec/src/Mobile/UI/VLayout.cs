/*
 * A container element that owns an ordered collection of children, offers add, insert, remove and
 * find helpers over it, and keeps the native view in step with it. UpdateUI checks the
 * collection's changed flag. After a change, it updates the recorder paths and then either queues
 * a regeneration with the Batcher or rebuilds the native children at once. Otherwise it passes
 * UpdateUI down to each child that is not excluded. RegenerateNative runs on the UI thread,
 * empties the native container, adds back each child that is not excluded, and then clears the
 * flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Synotec.Common.Utils;

namespace Synotec.Mobile.UI
{
    public partial class VLayout : VVisualElement, IFlexContainer, IFlexItem, IEnumerable
    {
        public bool ForceLayout { get; set; }
        private float?[] _cachedSize;
        /// <summary>
        /// A two-slot cache created on first read, so CachedSize never returns null.
        /// </summary>
        public float?[] CachedSize => _cachedSize ?? (_cachedSize = new float?[2]);

        protected VVisualElementCollection _children;
        public int Count => this.Children.Count;
        public VVisualElementCollection Children => _children ??= new VVisualElementCollection(this, -1);

        public List<T> ChildrenOfTypeRecurse<T>()
            where T : VVisualElement
        {
            // Matches the exact runtime type, so a subclass of T is not collected at this level.
            // Child containers are then searched recursively.
            List<T> l = this.Children
                .Where((VVisualElement child) => child.GetType() == typeof(T))
                .Select((VVisualElement c) => c as T)
                .ToList();

            foreach (VVisualElement child in this.Children
                .Where((VVisualElement child) => child is IFlexContainer))
            {
                l.AddRange((child as VLayout).ChildrenOfTypeRecurse<T>());
            }

            return l;
        }

        IEnumerator IEnumerable.GetEnumerator() => this.Children.GetEnumerator();

        public VLayout()
        {
        }

        public VLayout(string name)
            : this()
        {
            Name = name;
        }

        /// <summary>
        /// Each argument left null keeps the value from the matching backing field, so a call
        /// changes only what it names. The layout is returned for chaining.
        /// </summary>
        public VLayout Set(string bgColor = null, string borderColor = null, int? borderWidth = null, CornerRadius corners = null, bool? visible = null, Func<VVisualElement, bool> visibleFn = null, Visibility? visibility = null)
        {
            this.BgColor = bgColor ?? this._BgColor;
            this.BorderColor = borderColor ?? this._BorderColor;
            this.BorderWidth = borderWidth ?? this._BorderWidth;
            this.CornerRadius = corners ?? this._CornerRadius;
            this.Visibility = visible.HasValue ? visible.Value.ToVisibility() : this._Visibility;
            this.Visibility = visibility ?? this._Visibility;
            this.VisibleFn = visibleFn ?? this.VisibleFn;

            return this;
        }

        public virtual void Add(VVisualElement child) => this.Children.Add(child);
        public virtual void Add(params VVisualElement[] children) => this.Children.AddRange(children);
        public void AddRange(IEnumerable<VVisualElement> children) => this.Children.AddRange(children);
        public virtual void InsertAt(int index, VVisualElement child) => this.Children.InsertAt(index, child);
        public virtual void Remove(VVisualElement child)
        {
            if (child == null)
            {
                return;
            }
            this.Children.Remove(child);
        }
        public virtual void RemoveAt(int index) => this.Children.RemoveAt(index);
        public virtual void Clear() => this.Children.Clear();
        /// <summary>
        /// With no argument, CallerMemberName passes the name of the calling member, so a property
        /// getter that calls Find() looks for a child named like the property.
        /// </summary>
        public T Find<T>([CallerMemberName] string childName = null)
            where T : VVisualElement => this.Children.FindRecurse<T>(childName);
        public VVisualElement Find([CallerMemberName] string childName = null) => Find<VVisualElement>(childName);

        /// <summary>
        /// Paths are kept up to date only when a recorder is configured. Each child gets a path
        /// built from this layout, its index and its type. The child then updates its own children
        /// with itself as the parent.
        /// </summary>
        public override void UpdatePath(VElement parent)
        {
            // update UI paths here.
            if (AppConfig.Recorder == null)
            {
                return;
            }
            base.UpdatePath(parent);

            foreach (VVisualElement el in this.Children)
            {
                el.UIPath = UIPath.CreateIndexed(
                    this, this.Children.IndexOf(el), el.GetType());
                el.UpdatePath(this);
            }
        }

        public override bool UpdateUI(bool updateAllProps = false)
        {
            if (IgnoreNativeCalls)
            {
                return false;
            }

            // The flag is read before regenerating because RegenerateNative resets it. After a
            // change, the per-child pass below is skipped, since regeneration already runs
            // UpdateUI(true) on reused child views and ToNative on new ones.
            bool childrenChanged = this.Children.HasChanged;
            if (childrenChanged)
            {
                this.OnChildrenChanged();
            }

            base.UpdateUI(updateAllProps);

            if (!childrenChanged)
            {
                foreach (VVisualElement child in this.Children.Where((VVisualElement c) => !c.Excluded))
                {
                    child.UpdateUI(updateAllProps);
                }
            }

            return true;
        }

        protected void OnChildrenChanged()
        {
            this.UpdatePath(this);
            if (this.BatchNativeCalls)
            {
                Batcher.QueueRegen(this);
            }
            else
            {
                this.RegenerateNative();
            }
        }

        public virtual void RegenerateNative()
        {
            if (this.NativeView == null)
            {
                return;
            }

            VUtils.EnsureOnUiThread();
            this.RemoveNative();
            this.ChildrenToNative();
            // Resetting the flag last means the next UpdateUI regenerates only if the collection
            // changes again.
            this.Children.ResetChanged();
        }

        protected void ChildrenToNative()
        {
            foreach (VVisualElement c in this.Children.Where((VVisualElement c) => !c.Excluded))
            {
                // A child that already has a native view gets its frame set and a full property
                // update instead of a new view. In both cases its native view is then added to
                // this container.
                if (c.NativeView != null) // reusing view
                {
                    c.SetNativeFrame();
                    c.UpdateUI(true);
                }
                else
                {
                    c.ToNative();
                }

                this.AddNative(c.NativeView);
            }
        }

        public override void OnDetach()
        {
            this.Children.DetachAll();
            base.OnDetach();
        }
    }
}

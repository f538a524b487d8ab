/*
 * Owns the ordered children of an IFlexContainer: adding validates the child and sets its Parent
 * to the container, removing detaches it and clears Parent. Every add, removal or DetachAll sets a
 * changed flag and bumps the root's MutationId, and the Recurse methods walk into the children of
 * nested containers. A scroll container accepts at most one child, which must be a non-scrolling
 * container.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using Synotec.Common.Utils;

namespace Synotec.Mobile.UI
{
    public class VVisualElementCollection : IEnumerable<VVisualElement>, IDisposable
    {
        private bool _isScroller;
        private IFlexContainer _parent;
        private List<VVisualElement> _items;
        private bool _changed;

        public VVisualElementCollection(IFlexContainer parent, int capacity = -1)
        {
            _parent = parent;
            _isScroller = parent is IFlexScrollContainer;
            _items = capacity > 0 ? new List<VVisualElement>(capacity) : new List<VVisualElement>();
        }

        /// <summary>
        /// Validation runs first, so a rejected child leaves the list untouched. OrderChildren only
        /// ever turns on: once any child has a non-zero Flex.Order it stays true, even after that
        /// child is removed.
        /// </summary>
        public void Add(VVisualElement child)
        {
            ValidateChild(child);
            _items.Add(child);

            child.Parent = _parent;

            _parent.Flex.OrderChildren = _parent.Flex.OrderChildren || (child.Flex.Order != 0);
            MarkChanged();
        }

        /// <summary>
        /// Adds one at a time; if a later item fails validation, the earlier ones stay added.
        /// </summary>
        public void AddRange(IEnumerable<VVisualElement> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void InsertAt(int index, VVisualElement child)
        {
            ValidateChild(child);
            _items.Insert(index, child);
            child.Parent = _parent;

            _parent.Flex.OrderChildren = _parent.Flex.OrderChildren || (child.Flex.Order != 0);
            MarkChanged();
        }

        public void Remove(VVisualElement child)
        {
            child.Detach();
            child.Parent = null;
            _items.Remove(child);
            MarkChanged();
        }

        public void RemoveAt(int index)
        {
            var child = _items[index];
            Remove(child);
        }

        /// <summary>
        /// Removes from the front so each child goes through Remove, and each removal marks a
        /// change.
        /// </summary>
        public void Clear()
        {
            while (Count > 0)
            {
                RemoveAt(0);
            }
        }

        public IEnumerator<VVisualElement> GetEnumerator()
        {
            return (_items ?? Enumerable.Empty<VVisualElement>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void ValidateChild(VVisualElement child)
        {
            if (_parent == child)
            {
                throw new ArgumentException("Cannot add item into self");
            }

            if (child.Parent != null)
            {
                throw new ArgumentException("Child already has a parent");
            }

            // Counts the current items, so a scroller's second child is rejected.
            if (_isScroller && _items.Count == 1)
            {
                throw new ArgumentException("Scroll containers cannot have more than one child. Wrap your items in a container and use that as your scroller child");
            }

            if (_isScroller)
            {
                if (!(child is IFlexContainer) || child is IFlexScrollContainer)
                {
                    throw new ArgumentException("Scroll containers must have a regular container as it's only child");
                }
            }
        }

        public int Count => _items.Count;
        public int IndexOf(VVisualElement child) => _items.IndexOf(child);
        public VVisualElement this[int index] => _items[index];
        public bool HasChanged => _changed;

        /// <summary>
        /// The MutationId is bumped only when the parent has a Root; the flag stays set until a
        /// reset.
        /// </summary>
        void MarkChanged()
        {
            _changed = true;
            if (_parent?.Root != null)
            {
                _parent.Root.MutationId++;
            }
        }

        public void ResetChanged()
        {
            _changed = false;
        }

        /// <summary>
        /// Clears this flag and those of nested containers, depth first.
        /// </summary>
        public void ResetChangedRecurse()
        {
            _changed = false;
            foreach (var child in _items.Where(c => c is IFlexContainer))
            {
                ((IFlexContainer)child).Children.ResetChangedRecurse();
            }
        }

        /// <summary>
        /// Each child's frame is set before the frames of its own children.
        /// </summary>
        public void SetNativeFrameRecurse()
        {
            foreach (var child in _items)
            {
                child.SetNativeFrame();
                (child as IFlexContainer)?.Children?.SetNativeFrameRecurse();
            }
        }

        public List<VVisualElement> CollectNamedItems()
        {
            var result = new List<VVisualElement>();
            CollectItemsRecurse(result, (item) => item.Name.HasValue());

            return result;
        }

        /// <summary>
        /// Pre-order: an item is tested before its descendants, so results list parents ahead of
        /// their children.
        /// </summary>
        private void CollectItemsRecurse(List<VVisualElement> result, Func<VVisualElement, bool> condition)
        {
            foreach (var item in _items)
            {
                if (condition(item))
                    result.Add(item);

                (item as IFlexContainer)?.Children?.CollectItemsRecurse(result, condition);
            }
        }

        /// <summary>
        /// Checks this list's names before descending, so a shallower match wins. If the first
        /// match here is not a T, this call returns null without searching deeper.
        /// </summary>
        public T FindRecurse<T>(string name) where T : VVisualElement
        {
            if (!name.HasValue())
                return null;

            var item = _items.FirstOrDefault(child => child.Name == name);
            if (item != null)
                return item as T;

            foreach (var child in _items.Where(child => child is IFlexContainer))
            {
                item = ((IFlexContainer)child).Children?.FindRecurse<T>(name);
                if (item != null)
                    return item as T;
            }

            return null;
        }

        /// <summary>
        /// Children are detached but stay in the list with Parent still set.
        /// </summary>
        public void DetachAll()
        {
            foreach (var child in _items)
            {
                child.Detach();
            }
            MarkChanged();
        }

        /// <summary>
        /// Drops the parent and empties the list without detaching children or marking a change.
        /// </summary>
        public void Dispose()
        {
            _parent = null;
            _items?.Clear();
        }

    }
}

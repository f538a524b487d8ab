/*
 * Indexes an observable collection as consecutive runs of elements that share a range key, so
 * callers can fetch the elements of a key's run, or one element by its position within the run. A
 * mirror list keeps the source order, and a linked list of key and size pairs records the runs in
 * that same order. The constructor builds both from the existing items and subscribes to source
 * changes, which go through Added, Removed and Cleared. Run start positions are never stored; they
 * are recomputed by summing the sizes of earlier runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.ObjectModel;
using ServiceStack.Common;
namespace NRosa.Core.Model.Instance
{
	public partial class RangeIndex<TElement> where TElement : class
	{
		private readonly ObservableCollection<TElement> _source;
		private readonly List<TElement> _indexedSource;
		private readonly Func<TElement, string> _getRangeKey;
		private readonly bool _allowDuplicates;
		/// <summary>
		/// Run sizes sum to _indexedSource.Count. When duplicates are not allowed, each key has at
		/// most one run.
		/// </summary>
		private readonly LinkedList<RangeInfo> _rangeInfos;
		
		public RangeIndex(bool allowDuplicates, Func<TElement, string> rangeKeySelector, 
		                  ObservableCollection<TElement> source)
		{
			_rangeInfos = new LinkedList<RangeIndex<TElement>.RangeInfo>();
			_getRangeKey = rangeKeySelector;
			_allowDuplicates = allowDuplicates;
			_source = source;
			_indexedSource = new List<TElement>();
			
			lock(_rangeInfos) {
				for(var i=0; i < _source.Count; i++) {
					Added(_source[i], i);
				}
				
				_source.CollectionChanged += HandleSourceCollectionChanged;
			}
		}
		
		~RangeIndex()
		{
			_source.CollectionChanged -= HandleSourceCollectionChanged;
		}
		
		/// <summary>
		/// With duplicates allowed, rangeIndex continues across runs of the same key. For example,
		/// with runs A(2), B(1), A(3), index 3 becomes 1 in the second A run, which gives mirror
		/// position 3+1=4.
		/// </summary>
		public TElement GetElementForRange(string rangeKey, int rangeIndex)
		{
			lock(_rangeInfos) {
				for(var rangeInfoNode = _rangeInfos.First; rangeInfoNode != null; rangeInfoNode = rangeInfoNode.Next) {
				    var rangeInfo = rangeInfoNode.Value;
					if(!rangeInfo.Key.Equals (rangeKey)) continue;
					
					if(rangeIndex < rangeInfo.Size) 
						return _indexedSource[StartIndex(rangeInfoNode) + rangeIndex];
					
					if(!_allowDuplicates)
						return null;
					
					rangeIndex -= rangeInfo.Size;
				}
				return null;
			}
		}
		
		/// <summary>
		/// Copies each run's elements from its start to its end, inclusive. Without duplicates it
		/// stops after the first matching run.
		/// </summary>
		public List<TElement> GetElementsForRange(string rangeKey)
		{
			lock(_rangeInfos) {
				var result = new List<TElement>();
				for(var rangeInfoNode = _rangeInfos.First; rangeInfoNode != null; rangeInfoNode = rangeInfoNode.Next) {
				    var rangeInfo = rangeInfoNode.Value;
					if(!rangeInfo.Key.Equals (rangeKey)) continue;
					
					var start = StartIndex(rangeInfoNode);
					var end = EndIndex(rangeInfoNode);
					for(var i = start; i <= end; i++) {
						result.Add(_indexedSource[i]);
					}
					if(!_allowDuplicates) 
						break;
				}
				return result;
			}
		}
		
		/// <summary>
		/// The mirror list is updated first, but the runs still describe the layout from before the
		/// insert. So FindForIndex(index) finds the run of the element that has just been shifted
		/// right.
		/// </summary>
		private void Added(TElement element, int index)
		{
			_indexedSource.Insert(index, element);
			var rangeKey = _getRangeKey(element);
			if(index == 0 && _rangeInfos.First == null) {
				_rangeInfos.AddFirst(NewRange(element, size:1));
				return;
			}
			
			// Appending at the end either extends the last run or adds a new one.
			if(_indexedSource.Count - 1  == index) {
				var lastRange = _rangeInfos.Last.Value;
				if (rangeKey.Equals(lastRange.Key)) {
					lastRange.Size++;
				} else {
					_rangeInfos.AddLast(NewRange(element, 1));
				}
				if(!_allowDuplicates && _rangeInfos.Where(r => r.Key.Equals(rangeKey)).Count () > 1) {
					throw NoDuplicatesAllowedException(rangeKey);
				}
			} else 
			{
				var inRange = FindForIndex(index);
				var beforeRange = FindForIndex(index - 1);
				
				if(inRange == null) {
					throw new ArgumentOutOfRangeException("index");
				}
				// At a run boundary, a matching earlier run is extended, not the later one.
				if(beforeRange != null && beforeRange.Value.Key.Equals(rangeKey)) {
					inRange = beforeRange;
				}
				if (rangeKey.Equals(inRange.Value.Key)) {
					inRange.Value.Size++;
				} else {
					// If the key differs from the run, the new element either goes before the run
					// or splits it. For example, inserting X at 2 into A at 0..4 gives A(2), X(1),
					// A(4-2+1=3).
					var inRangeStart = StartIndex(inRange);
					if(index == inRangeStart) {
						if(!_allowDuplicates && _rangeInfos.Any(r => r.Key.Equals(rangeKey)))
							throw NoDuplicatesAllowedException(rangeKey);
						_rangeInfos.AddBefore(inRange, NewRange(element, 1));
					} else {
						if(!_allowDuplicates) 
							throw NoDuplicatesAllowedException(rangeKey);

						var inRangeEnd = EndIndex(inRange);
						inRange.Value.Size = index - inRangeStart;
						var addedNode = _rangeInfos.AddAfter(inRange, NewRange(element, 1));
						_rangeInfos.AddAfter(addedNode, NewRange(inRange.Value.Key, inRangeEnd - index + 1));
					}
				}
			}
		}
		
		/// <summary>
		/// FindForIndex still uses the old layout, so it returns the run that held the removed
		/// element.
		/// </summary>
		private void Removed(TElement element, int index)
		{			
			_indexedSource.RemoveAt(index);
			
			var range = FindForIndex(index);
			if(range == null) {
				throw new ArgumentOutOfRangeException("index");
			}
			var info = range.Value;
			var newSize = --info.Size;
			// When a run empties, its neighbours may now touch. If they share a key, they are
			// merged: A(2), B(1), A(3) without B becomes A(5).
			if(newSize == 0) {
				var prev = range.Previous;
				var next = range.Next;
				
				_rangeInfos.Remove(range);
				if(prev == null || next == null) 
					return;
				if(prev.Value.Key.Equals(next.Value.Key)) {
					if(!_allowDuplicates) {
						throw NoDuplicatesAllowedException(next.Value.Key);
					}
					prev.Value.Size += next.Value.Size;
					_rangeInfos.Remove(next);
				}
			}
		}
		
		private void Cleared()
		{
			_indexedSource.Clear();
			_rangeInfos.Clear();
		}
		
		private Exception NoDuplicatesAllowedException(string rangeKey)
		{
			return new InvalidOperationException("Duplicate ranges are not allowed. Range " + rangeKey + " would cause a duplicate");
		}
		
		private RangeInfo NewRange(TElement element, int size)
		{
			return NewRange(_getRangeKey(element), size);
		}
		private RangeInfo NewRange(string key, int size)
		{
			return new RangeInfo(key){ Size = size};
		}
		
		/// <summary>
		/// Walks the runs in order and returns null for a negative index or one past the end. Each
		/// step recomputes the start, so the cost grows quadratically with the number of runs.
		/// </summary>
		private LinkedListNode<RangeInfo> FindForIndex(int index) 
		{
			for(var node = _rangeInfos.First; node != null; node = node.Next) {
				var start = StartIndex(node);
				if(index < start) {
					return null;
				}
				var end = EndIndex(node);
				if(index >= start && index <= end)
					return node;
			}
			return null;
		}
		
		private int StartIndex(LinkedListNode<RangeInfo> node)
		{
			if(node.Previous == null) 
				return 0;
			var count = 0;
			for(var n = node.Previous; n != null; n = n.Previous) {
				count += n.Value.Size;
			}
			return count;
		}
		
		private int EndIndex(LinkedListNode<RangeInfo> node)
		{
			return StartIndex(node) + node.Value.Size - 1;
		}		
		
		[DebuggerDisplay("{Key} {Size}")]
		class RangeInfo
		{
			public string Key { get; private set; }
			public int Size { get; set; }
			
			public RangeInfo(string key)
			{
				// IsNullOrEmpty rejects empty keys as well as null ones.
				if(key.IsNullOrEmpty()) {
					throw new ArgumentException("Range key cannot be null", "key");
				}
				Key = key;
			}
		}
	}
}

/*
 * Mirrors each change of the observed source collection into the run bookkeeping while holding a
 * lock on _rangeInfos.
 */
using System.Collections.Specialized;

namespace NRosa.Core.Model.Instance
{
	public partial class RangeIndex<TElement> where TElement : class
	{
		/// <summary>
		/// Keeps the runs in step with the source list.
		/// </summary>
		private void HandleSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			lock(_rangeInfos) {
				if(e.Action == NotifyCollectionChangedAction.Reset) {
					// A reset rebuilds everything from the source's current contents.
					Cleared();
					for(var i = 0; i < _source.Count; i++) {
						Added(_source[i], i);
					}
					return;
				}
				if(e.OldItems != null) {
					// Removals go from highest index down, so earlier indices stay valid; a
					// replace becomes removals followed by additions.
					for(var i = e.OldItems.Count - 1; i >= 0; i--) {
						Removed((TElement)e.OldItems[i], e.OldStartingIndex + i);
					}
				}
				if(e.NewItems != null) {
					for(var i = 0; i < e.NewItems.Count; i++) {
						Added((TElement)e.NewItems[i], e.NewStartingIndex + i);
					}
				}
			}
		}
	}
}

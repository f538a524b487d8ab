/*
 * Builds an Android ListView from virtual list rows and keeps the two in step. VListView holds the
 * model list, a caller-supplied factory that turns a position into a VListItem, and a cache of one
 * VListItem per position. ListViewAdapter asks it for the count, the items and the view types, and
 * turns each item into a native row, either by building a new view or by attaching to a recycled
 * one. ReloadData is only queued; when InvokeNative runs it, the cache is cleared, the model is
 * swapped and the adapter is told to refresh. VListItem is the default row, and the set of parts
 * it excludes forms the key for view recycling.
 */
using Android.Graphics.Drawables;
using Android.Widget;
using Synotec.Common.Utils;

namespace Synotec.Mobile.UI
{
	public class VListView : VControl
	{
        /// <summary>
        /// When false, ToNative strips the native divider; within this class it is read only in
        /// ToNative, so it has to be set before the native view is built.
        /// </summary>
        internal bool ShowRowDivider = true;

        public VListView()
            : base()
        {
            //Defaults
            _BgColor = "#FFFFFF";
            // Starts with an empty list, so the adapter sees a count of 0 until ReloadData
            // supplies a model.
            _model = new System.Collections.Generic.List<VListItem>();
        }

        public override Android.Views.View ToNative()
        {
            var nativeView = new Android.Widget.ListView(GetContext());
            if (!ShowRowDivider)
            {
                // Clearing the divider drawable and zeroing its height together remove the
                // separator between rows.
                nativeView.Divider = null;
                nativeView.DividerHeight = 0;
            }
            // Attach installs the adapter and the tap handler on the freshly built view.
            Attach(nativeView, false);
            return nativeView;
        }

        public override void Attach(Android.Views.View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            var nativeListView = element as Android.Widget.ListView;
            // A new adapter is created on every attach, including reuse; it holds no rows itself
            // and reads count and items back from this control.
            nativeListView.Adapter = new ListViewAdapter(this);
            // The tap handler is hooked only if ItemTapped is already set at attach time; setting
            // ItemTapped later through Set does not subscribe it until the next Attach.
            if (ItemTapped != null)
            {
                nativeListView.ItemClick += HandleItemClick;
            }
        }

        private void HandleItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            // Position is the row index Android reports, which is also the model index because the
            // adapter passes positions straight to GetItem.
            OnItemTapped(e.Position);
        }

        /// <summary>
        /// Filled lazily by GetItem and emptied only when ReloadData runs, so a built item stays
        /// tied to its position until the model is replaced.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, VListItem> _cachedVListItems = new System.Collections.Generic.Dictionary<int, VListItem>(); // One VListItem per position

        /// <summary>
        /// Does nothing until a native ListView exists; otherwise asks the adapter to refresh,
        /// which makes the ListView query Count and its rows again.
        /// </summary>
        private void ReloadDataNative()
        {
            var nativeListView = NativeView as ListView;
            if (nativeListView != null)
            {
                (nativeListView?.Adapter as ListViewAdapter)?.NotifyDataSetChanged();
            }
        }

        public override void OnDetachNative()
        {
            var nativeListView = NativeView as ListView;
            if(nativeListView != null)
            {
                // Undoes the subscription made in Attach so the detached view no longer calls back
                // into this control.
                nativeListView.ItemClick -= HandleItemClick;
            }
            base.OnDetachNative();
        }

        /// <summary>
        /// Holds the rows' source data; only its Count and enumeration are used here, and the row
        /// objects themselves come from _getItemFn by position.
        /// </summary>
        private System.Collections.IList _model;

        public void ReloadData(System.Collections.IList newModel)
        {
            // The model travels as the single parameter, and the method name is the key
            // InvokeNative matches on.
            var parms = new System.Collections.IList[]{ newModel };
            QueueNativeCall(parms, nameof(ReloadData));
        }

        public override bool InvokeNative(object[] parameters, string methodName)
        {
            // Base handlers get first pick; this override only claims the ReloadData name and
            // returns false for anything else.
            if (base.InvokeNative(parameters, methodName)) return true;

            if (methodName == nameof(ReloadData))
            {
                // The cache is cleared before the model is swapped, so no row built from the old
                // model is returned for a position in the new one.
                _cachedVListItems.Clear();
                // A parameter that is not an IList becomes null, which GetItemCount treats as zero
                // rows.
                _model = parameters[0] as System.Collections.IList;

                ReloadDataNative();

                _hasAttachedAllProps = false;
                UpdateUI();
                return true;
            }

            return false;
        }

        private float _calculatedWidth;

        //Called by ListViewAdapter
        public VListItem GetItem(int position)
        {
            // Returns the cached item for a position, or builds one through _getItemFn, caches it
            // and wires its width and path. The adapter calls this from its indexer, from
            // GetItemViewType and from GetView, so one position can pass through here several
            // times for a single draw.
            VListItem item = null;
            if (_cachedVListItems.ContainsKey(position))
            {
                item = _cachedVListItems[position];
                // Detach. Adapter is using ConvertView directly for this new position.
                item.Detach();
            }
            else
            {
                // _getItemFn comes from Set; built items are never evicted one by one, only all at
                // once by ReloadData.
                item = _getItemFn(position);

                _cachedVListItems.Add(position, item);
                // Width follows the list's current Frame[2] minus the scroll bar width, never
                // below zero: a Frame[2] of 360 with a bar width of 8 gives 352, and 4 with 8
                // gives 0.
                item.Flex.WidthFn = () => System.Math.Max(0, Flex.Frame[2] - VirtualUI.D.VerticalScrollBarWidth);
                item.Flex.Height = float.NaN;

                //Create Shared Unique Path (ex Content.MyList[0]) used for reusing visuals, but bindings are usually included in layout subtree paths
                item.UIPath = Synotec.Mobile.UI.UIPath.CreateIndexed(this, position, item.GetType());

                //Call UpdatePath to also create all bindings
                if (item != null) {
                    item.UpdatePath(this);
                }
            }

            //Changing widths can invalidate cached items
            if (item.Flex.Frame[2] != item.Flex.WidthFn())
            {
                // Layout is redone only when the stored width differs from what WidthFn gives now,
                // e.g. a cached row laid out at 352 after the list has widened so that WidthFn
                // returns 392.
                item.CalcLayout(false, true);
            }

            // NaN becomes 0 here, so anything reading Frame[3] after GetItem always sees a number.
            item.Flex.Frame[3] = float.IsNaN(item.Flex.Frame[3]) ? 0 : item.Flex.Frame[3];
            item.Context = RootLayout?.Context; //Dissociate RootContext before returning

            return item;
        }

        public int IndexOf(VListItem item)
        {
            // Scans only cached positions and returns the first matching key, so an item that was
            // never requested, or one built before the last ReloadData, yields -1.
            foreach (var itemkv in System.Linq.Enumerable.Where<System.Collections.Generic.KeyValuePair<int, VListItem>>(_cachedVListItems, kv => kv.Value == item))
            {
                return itemkv.Key;
            }
            return -1;
        }

        public override void SetNativeFrame()
        {
            base.SetNativeFrame();

            //Reload Data to Re-Evaluate Height and Cells
            if (_calculatedWidth > 0 && _calculatedWidth != Flex.Frame[3])
            {
                // The first call only records Frame[3] because _calculatedWidth starts at 0; after
                // that, a change reloads: 600 then 640 reloads, 640 again does not.
                ReloadDataNative();
            }
            _calculatedWidth = Flex.Frame[3];
        }

        /// <summary>
        /// Created on the first tap and shared by all later taps on this list.
        /// </summary>
        private EventThrottler ItemTappedEventThrottler;

        public System.Action<VListView, int> ItemTapped { get; set; }

        public void OnItemTapped(int position)
        {
            if (ItemTapped == null) return;

            if (ItemTappedEventThrottler == null)
            {
                ItemTappedEventThrottler = new EventThrottler();
            }
            // Taps that TryEnter(500) rejects are dropped rather than queued.
            if (!ItemTappedEventThrottler.TryEnter(500)) return;

            this.RecordUIEvent(position);
            // ItemTapped is read when the scheduled action runs, not now, so a handler swapped in
            // between is the one that gets called.
            ScheduleInput(() => ItemTapped(this, position));
        }

        public int GetItemCount()
        {
            // A null model counts as no rows.
            return _model?.Count ?? 0;
        }

        private System.Func<int, VListItem> _getItemFn;

        public VListViewEnumerator GetEnumerator()
        {
            // Lets foreach run over a VListView directly, because C# foreach binds to a public
            // GetEnumerator. The model must not be null, since the enumerator calls GetEnumerator
            // on it when it is built. Each item is fetched through GetItem and has its path
            // refreshed against this list.
            return new VListViewEnumerator(_model, (int idx) => {
                var item = GetItem(idx);
                item?.UpdatePath(this);
                return item;
            });
        }

        /// <summary>
        /// Walks the model only to count positions and maps each position to a VListItem lazily
        /// through the supplied function.
        /// </summary>
        public class VListViewEnumerator : System.Collections.Generic.IEnumerator<VListItem>
        {
            private System.Func<int, VListItem> _getItemFn;
            private System.Collections.IEnumerator _modelEnumerator;
            /// <summary>
            /// Static, so it counts constructions across every enumerator; within this class it is
            /// only ever incremented.
            /// </summary>
            private static int count = 0;

            public VListViewEnumerator(System.Collections.IList model, System.Func<int, VListItem> getItemFn)
            {
                ++count;
                _getItemFn = getItemFn;
                _modelEnumerator = model.GetEnumerator();
                // Starts before the first element, so Current is only valid after MoveNext has
                // returned true.
                CurrentIndex = -1;
            }

            public int CurrentIndex { get; private set; }

            public bool MoveNext()
            {
                try
                {
                    if (_modelEnumerator.MoveNext())
                    {
                        // CurrentIndex counts the model elements passed so far, giving the
                        // position that Current feeds to _getItemFn.
                        CurrentIndex++;
                        return true;
                    }
                }
                catch(System.InvalidOperationException)
                {
                    //Probably disconnected from API
                }
                // Reached at the end of the model and also when the model enumerator throws
                // InvalidOperationException, for example after the list changes during the loop,
                // so such a loop ends quietly instead of failing.
                return false;
            }

            public void Reset()
            {
                _modelEnumerator.Reset();
                CurrentIndex = -1;
            }

            /// <summary>
            /// Calls _getItemFn on every read, so reading Current twice goes through GetItem twice.
            /// </summary>
            public VListItem Current => _getItemFn(CurrentIndex);

            object System.Collections.IEnumerator.Current => Current;

            public void Dispose()
            {
                // Dropping both references ends the link to the list and the model; the enumerator
                // cannot be used afterwards.
                _getItemFn = null;
                _modelEnumerator = null;
            }
        }

        public void Set
        (
            System.Func<int, VListItem> getItemFn = null,
            System.Action<VListView, int> itemTapped = null,
            System.Func<VVisualElement, bool> visibleFn = null
        )
        {
            // Every argument is optional and null keeps the current value, so Set can add or
            // replace a setting but never clear one.
            _getItemFn = getItemFn ?? _getItemFn;
            ItemTapped = itemTapped ?? ItemTapped;
            VisibleFn = visibleFn ?? VisibleFn;
        }
    }

    /// <summary>
    /// Bridges Android's adapter calls to VListView; apart from the view-type keys, it holds no row
    /// state of its own.
    /// </summary>
    public class ListViewAdapter : Android.Widget.BaseAdapter<VListItem>
    {
        protected Android.Content.Context _context;
        protected VListView _vListView;

        public ListViewAdapter(VListView lv)
        {
            _vListView = lv;
        }

        public override int Count
        {
            // Read on every Android query, so it reflects the current model without copying it.
            get { return _vListView.GetItemCount(); }
        }

        /// <summary>
        /// Android needs a fixed type count; ReuseKey values beyond the first 10 distinct ones are
        /// not recycled.
        /// </summary>
        public override int ViewTypeCount => MAX_REUSEKEY_TYPES;

        public override VListItem this[int position]
        {
            //This is time consuming first (populating layout) operation
            get
            {
                return _vListView.GetItem(position);  
            } 
        }

        public override long GetItemId(int position)
        {
            // Uses the item's hash code as the row id, widened from int to long.
            return this[position].GetHashCode();
        }

        private const int MAX_REUSEKEY_TYPES = 10;
        /// <summary>
        /// Grows only, up to MAX_REUSEKEY_TYPES entries, and is never cleared, so a key keeps the
        /// same view type for the life of the adapter.
        /// </summary>
        protected System.Collections.Generic.List<string> _itemKeys = new System.Collections.Generic.List<string>(MAX_REUSEKEY_TYPES); //_itemTypeKeys Index = ViewType

        public override int GetItemViewType(int position)
        {
            VListItem item = _vListView.GetItem(position);
            // View types are handed out in first-seen order: the first row keyed "VListItem" gets
            // 0 and a later "VListItemThumb" gets 1, while an eleventh distinct key gets
            // ItemViewTypeIgnore, so Android does not recycle those rows.
            if (!_itemKeys.Contains(item.ReuseKey))
            {
                if (_itemKeys.Count >= MAX_REUSEKEY_TYPES)
                    return Android.Widget.AdapterView.ItemViewTypeIgnore;
                _itemKeys.Add(item.ReuseKey);
            }
            return _itemKeys.IndexOf(item.ReuseKey);
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            // GetItem may return a cached row that was already shown at this position before.
            var item = _vListView.GetItem(position);

            item.Detach(); //Create Layout before attaching
            if (convertView == null) //Just created, never recycled
            {
                convertView = item.ToNative();
            }
            else //Old View exists, recycled
            {
                // Android only passes back a view of the same view type, so the recycled view was
                // built for a row with the same ReuseKey.
                item.Attach(convertView, true);
            }

            return convertView;
        }

        protected override void Dispose(bool disposing)
        {
            // Clears both references so the adapter no longer holds on to the list.
            _vListView = null;
            _context = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Default list row: a root layout that builds its own child tree once in the constructor and
    /// looks its parts up by name afterwards.
    /// </summary>
    public class VListItem : VRootLayout
    {
        public override Android.Views.View ToNative()
        {
            // Rows render into a dedicated native row view rather than a generic container.
            var nativeView = new Synotec.Droid.UI.ListViewItem(GetContext());
            Attach(nativeView, false);
            return nativeView;
        }

        protected override bool BatchNativeCalls => false;

        /// <summary>
        /// Appends the name of each excluded part in a fixed order, so rows with the same set of
        /// exclusions share a key and can share a recycled view. For example, only Thumb and
        /// ThumbRight excluded gives "VListItemThumbThumbRight", and nothing excluded gives
        /// "VListItem".
        /// </summary>
        public virtual string ReuseKey => "VListItem" + (Thumb.Excluded ? "Thumb" : string.Empty) + (ThumbBox.Excluded ? "ThumbBox" : string.Empty) + (TitleLeft.Excluded ? "TitleLeft" : string.Empty) + (TitleRight.Excluded ? "TitleRight" : string.Empty) + (SubLeft.Excluded ? "SubLeft" : string.Empty) + (SubRight.Excluded ? "SubRight" : string.Empty) + (ThumbRight.Excluded ? "ThumbRight" : string.Empty);

        public VListItem()
        {
            Flex = new FlexSettings{ Padding = new FlexSpacing(10), AlignItems=FlexAlign.Start}; 
            AddRange(new System.Collections.Generic.List<VVisualElement>
            {
                new VImage{ 
                    // These Name values are the keys the accessor properties pass to Find, so
                    // renaming one here leaves its accessor finding nothing.
                    Name = "Thumb", 
                    Flex = { 
                        Margin = FlexExtensions.Right(15), 
                        MaxHeight = VirtualUI.S.ThumbSize, 
                        MaxWidth = VirtualUI.S.ThumbSize 
                    } 
                }, 
                new VLabel {
                    Name = "ThumbBox",
                    TextAlign = Align.Middle,
                    Flex = { 
                        Height = AppConfig.Styles.IconSize, 
                        Width = AppConfig.Styles.IconSize, 
                        Margin = FlexExtensions.Right(10),
                        AlignSelf = FlexAlign.Start
                    }
                }, 
                new VLayout
                { 
                    Name = "TitleContainer", 
                    //Ignores Parent Margin, Margin changes after UpdateLayout so cannot be propagated
                    //Needs to stack above the center aligned thumbimage, thumslighlty bigger than text, contains the margin
                    //__Note__ Native SubLeft HiddenControl disables clipping/ (laying row up to the image)
                    Flex = { 
                        Wrap = FlexWrap.Wrap, 
                        Grow = 1, 
                        AlignContent = FlexAlign.Start
                    }, 
                    Children = {
                        new VLabel {
                            // Each of the four labels starts at 0.5 width so that a left and right
                            // pair share a line; ResolveExcludeds widens one of them to 1 when its
                            // partner is empty.
                            Name = "TitleLeft", 
                            Flex = { 
                                Width = 0.5f,
                                Margin = FlexExtensions.Bottom(4) 
                            }
                        }, 
                        new VLabel {
                            Name = "TitleRight", 
                            TextAlign = Align.Right,
                            Flex = {
                                Width = 0.5f,
                                Margin = FlexExtensions.Bottom(4)
                            }
                        }, 
                        new VLabel {
                            Name = "SubLeft", 
                            Flex = {
                                Width = 0.5f,
                            }
                        },
                        new VLabel {
                            Name = "SubRight", 
                            TextAlign = Align.Right,
                            Flex = {
                                Width = 0.5f,
                            }
                        }
                    }
                }, 
                new VImage
                {
                    Name = "ThumbRight",
                    Size = 24,
                    Flex = { 
                        AlignSelf = FlexAlign.Center
                    }
                }
            });
        }

        public void RequestLayout()
        {
            CalcAndApplyLayout(); //Include constrainFn Calcs But Avoid Overall Height Recalc
        }

        public void ResolveExcludeds()
        {
            // A part is excluded only when it has no content of any kind: an image needs none of
            // Icon, Path or Url, and a label needs no Text.
            Thumb.Excluded = !SharedUtils.HasValue(Thumb.Icon) && 
                             !SharedUtils.HasValue(Thumb.Path) && 
                             !SharedUtils.HasValue(Thumb.Url);
            
            ThumbBox.Excluded = !SharedUtils.HasValue(ThumbBox.Text);

            TitleLeft.Excluded = !SharedUtils.HasValue(TitleLeft.Text);
            TitleRight.Excluded = !SharedUtils.HasValue(TitleRight.Text);
            // Widths follow the partner label: with both titles present each gets 0.5, and with
            // TitleRight empty TitleLeft gets 1. The same rule holds for the subtitles below.
            TitleLeft.Flex.Width = TitleRight.Excluded ? 1 : 0.5f;
            TitleRight.Flex.Width = TitleLeft.Excluded ? 1 : 0.5f;
            
            SubLeft.Excluded = !SharedUtils.HasValue(SubLeft.Text);
            SubRight.Excluded = !SharedUtils.HasValue(SubRight.Text);
            SubLeft.Flex.Width = SubRight.Excluded ? 1 : 0.5f;
            SubRight.Flex.Width = SubLeft.Excluded ? 1 : 0.5f;

            ThumbRight.Excluded = !SharedUtils.HasValue(ThumbRight.Icon) && !SharedUtils.HasValue(ThumbRight.Path) && !SharedUtils.HasValue(ThumbRight.Url);
        }

        /// <summary>
        /// Each accessor runs Find on every read instead of keeping a reference to the child.
        /// </summary>
        public VLayout TitleContainer => this.Find<VLayout>(nameof(TitleContainer));

        public VLabel TitleLeft => this.Find<VLabel>(nameof(TitleLeft));

        public VLabel TitleRight => this.Find<VLabel>(nameof(TitleRight));

        public VLabel SubLeft => this.Find<VLabel>(nameof(SubLeft));

        public VLabel SubRight => this.Find<VLabel>(nameof(SubRight));

        public VImage Thumb => this.Find<VImage>(nameof(Thumb));
        public VLabel ThumbBox => this.Find<VLabel>(nameof(ThumbBox));
        public VImage ThumbRight => this.Find<VImage>(nameof(ThumbRight));
    }
}

/*
 * Base for virtual UI elements that mirror an Android View. Each element holds flex layout
 * settings, appearance values that per-element functions can override, and a cached root layout
 * found through the parent chain. Property setters go through AssignAndSet, which queues the
 * change on the root's NativeUIBatcher when batching applies, or otherwise applies it at once
 * through SetNativeProperty. Attach binds the native view and applies its frame, and OnDetach
 * hands native cleanup to the UI thread. Taps are throttled, recorded and run on the root's input
 * worker when one exists.
 */
#nullable enable
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using Java.Lang;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Threading;
using System.Web;
using static Android.Provider.ContactsContract.CommonDataKinds;
using Color = Android.Graphics.Color;
using Thread = System.Threading.Thread;
using View = Android.Views.View;
using Activity = Android.App.Activity;

namespace Synotec.Mobile.UI
{
    public abstract class VVisualElement : VElement, IFlexItem
    {
        private IFlexContainer? _parent;
        /// <summary>
        /// Caches the root layout found through Parent; ResetRoot clears it whenever Parent is
        /// assigned.
        /// </summary>
        protected VRootLayout? _root;
        protected FlexSettings? _flex;
        protected Visibility _Visibility;
        protected string _BgColor;
        protected string _BorderColor;
        protected int _BorderWidth;

        public VVisualElement()
        {
            _Visibility = Visibility.Visible;
        }

        public View? NativeView { get; protected set; }
        /// <summary>
        /// Returns the activity that DroidUtils reports as current, not one tied to this element's
        /// view.
        /// </summary>
        public Activity GetContext()
        {
            return DroidUtils.CurrentActivity;
        }

        /// <summary>
        /// Bridges the native Click event to OnTapped, so native taps go through the same
        /// throttling and scheduling as other taps.
        /// </summary>
        private void HandleClick( object? sender, EventArgs e)
        {
            OnTapped();
        } 

        public virtual View ToNative()
        {
            throw new NotImplementedException("Descendant class must implement its own ToNative method");
        }

        /// <summary>
        /// Sets the view Id from Name when a name is given, marks the element attached and applies
        /// the flex frame. The click handler is hooked only if Tapped is already set at this point;
        /// assigning Tapped later does not hook it here.
        /// </summary>
        public virtual void Attach(View element, bool isReuse = false)
        {
            NativeView = element;
            if(Name.HasValue())
                NativeView.Id = DroidUtils.GetIdFromString(Name);
            IsAttached = true;
            SetNativeFrame();
            if (Tapped != null)
                NativeView.Click += HandleClick;
        }

        

        /// <summary>
        /// Frame holds x, y, width and height. Width and height become the layout size, x and y
        /// become the left and top margins, and the right and bottom margins come from Flex.Margin;
        /// every value passes through DroidUtils.Dps first. Example: a frame of 10, 20, 100, 40
        /// gives a size of 100 by 40 and margins of left 10 and top 20, before conversion.
        /// </summary>
        public virtual void SetNativeFrame()
        {
            if (IgnoreNativeCalls)
                return;
            
            VUtils.EnsureOnUiThread();

            SetNativePadding();

            int width = (int)DroidUtils.Dps(Flex.Frame[2]);
            int height = (int)DroidUtils.Dps(Flex.Frame[3]);

            // A view with no layout params gets new MarginLayoutParams; existing params are
            // changed only where the width or height differs.
            if (NativeView.LayoutParameters == null)
            {
                NativeView.LayoutParameters = new ViewGroup.MarginLayoutParams(width, height);
            }
            else
            {
                // Update dimensions individually
                if (NativeView.LayoutParameters.Width != width)
                    NativeView.LayoutParameters.Width = width;
                if (NativeView.LayoutParameters.Height != height)
                    NativeView.LayoutParameters.Height = height;
            }
            
            // Layout params from another container type carry no margins, so only the size is
            // applied and a layout is requested.
            if (!(NativeView.LayoutParameters is ViewGroup.MarginLayoutParams layoutParams))
            {
                // If LayoutParameters is not a MarginLayoutParams, request layout to update it
                if (!NativeView.IsLayoutRequested)
                    NativeView.RequestLayout();
                return;
            }

            
            // Assume all measurements to be set to primary and not auto
            int left = (int)DroidUtils.Dps(Flex.Frame[0]);
            int top = (int)DroidUtils.Dps(Flex.Frame[1]);
            int right = (int)DroidUtils.Dps(Flex.Margin.Right);
            int bottom = (int)DroidUtils.Dps(Flex.Margin.Bottom);
            
            // Set margins only if they differ to avoid unnecessary layout requests
            if (layoutParams.LeftMargin != left || layoutParams.TopMargin != top || layoutParams.RightMargin != right || layoutParams.BottomMargin != bottom)
            {
                layoutParams.SetMargins(left, top, right, bottom);
            }

            // RequestLayout is skipped when a layout is already pending.
            if (!NativeView.IsLayoutRequested)
                NativeView.RequestLayout();
        }

        public virtual void SetNativePadding()
        {
        
        }

        /// <summary>
        /// The base class gets the first chance to handle the property. This level handles only
        /// Visibility and returns false for anything else, so subclasses can carry on; SaveEnabled
        /// is switched off before any case is checked.
        /// </summary>
        public override bool SetNativeProperty([CallerMemberName] string propertyName = "")
        {
            if(base.SetNativeProperty(propertyName))
                return true;
            NativeView.SaveEnabled = false;
            switch (propertyName)
            {
                case "Visibility":
                    NativeView.Visibility = VUtils.Visibility(Visible);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the click hook added in Attach; it runs inside the UI-thread work that OnDetach
        /// queues.
        /// </summary>
        public virtual void OnDetachNative()
        {
            if (NativeView != null)
            {
                NativeView.Click -= HandleClick;
            }
        }

        #region === Core ===

        [IgnoreDataMember]
        public IFlexContainer? Parent
        {
            get => _parent;
            set
            {
                _parent = value;
                ResetRoot();
            }
        }

        /// <summary>
        /// Resolved lazily and cached: the parent's Root when it has one, otherwise the parent
        /// itself if it is a VRootLayout, otherwise null.
        /// </summary>
        [IgnoreDataMember]
        protected virtual VRootLayout? RootLayout => _root ??= (Parent?.Root ?? Parent) as VRootLayout;

        [IgnoreDataMember] public IFlexRoot? Root => RootLayout;

        // all we are doing here, is to ensure RootLayout is loaded if and when required
        public void ResetRoot()
        {
            _root = null;
            // Descendants resolve their root through this element, so the cache is cleared across
            // the whole subtree; otherwise they would keep the root of the old parent.
            if (this is not IFlexContainer container) return;
            foreach (var child in container.Children)
            {
                child._root = null;
                if (child is IFlexContainer)
                    child.ResetRoot();
            }
        }

        /// <summary>
        /// Walks up the Parent chain and returns true when container is any ancestor, or false once
        /// the chain ends.
        /// </summary>
        public virtual bool IsDescendedFrom(IFlexContainer container)
        {
            if (Parent == container) return true;
            return Parent?.IsDescendedFrom(container) == true;
        }

        /// <summary>
        /// Returns the nearest ancestor that satisfies query, starting with the parent and never
        /// testing this element; the search stops at the first parent that is not a VVisualElement.
        /// </summary>
        public VVisualElement? ParentWhere(Func<VVisualElement, bool> query)
        {
            if (Parent is not VVisualElement parent)
                return null;
            if (query(parent))
                return parent;
            return parent?.ParentWhere(query);
        }

        /// <summary>
        /// Matches the exact type T only, so a parent whose type is a subclass of T is passed over
        /// and the search continues upward.
        /// </summary>
        public T? ParentOfType<T>() where T : VVisualElement
        {
            if (Parent?.GetType() == typeof(T)) return Parent as T;
            if (Parent is not VVisualElement parent) return null;
            return parent.ParentOfType<T>();
        }

        /// <summary>
        /// Both a lazily created value and an assigned value pass through FlexInit, so the settings
        /// are bound to this element before use.
        /// </summary>
        public virtual FlexSettings Flex
        {
            get => _flex ?? (_flex = FlexInit(new FlexSettings()));
            set => _flex = FlexInit(value);
        }

        protected virtual FlexSettings FlexInit(FlexSettings flex)
        {
            return flex.Init(this);
        }

        public FlexEngine.SelfSizeDelegate? SelfSize { get; set; }

        /// <summary>
        /// When true, Visibility reports Gone unless the computed value is Cloaked.
        /// </summary>
        public bool Excluded { get; set; }

        #endregion

        #region === Appearance ===

        public bool Visible
        {
            get => Visibility == Visibility.Visible;
            // Maps false to Gone and passes the name Visibility, so SetNativeProperty and
            // PropertyNeedsLayout treat the change as a Visibility change.
            set => AssignAndSet(ref _Visibility, value ? Visibility.Visible : Visibility.Gone, "Visibility");
        }

        public Func<VVisualElement, bool>? VisibleFn { get; set; }

        public Visibility Visibility
        {
            get
            {
                // Precedence is VisibilityFn, then VisibleFn converted through
                // VUtils.ToVisibility, then the stored value. Example: with no VisibilityFn and a
                // VisibleFn that returns true, the result is the conversion of true; if Excluded
                // is set, any result other than Cloaked then becomes Gone.
                var visibility =
                    VisibilityFn?.Invoke(this) ??
                    (VisibleFn != null ? VUtils.ToVisibility(VisibleFn(this)) : _Visibility);

                if (Excluded && visibility != Visibility.Cloaked)
                    return Visibility.Gone;

                return visibility;
            }
            set => AssignAndSet(ref _Visibility, value);
        }

        public Func<VVisualElement, Visibility>? VisibilityFn { get; set; }

        public string BgColor
        {
            // A non-null result from BgColorFn wins over the stored colour. CornerRadius,
            // BorderColor and BorderWidth below follow the same pattern with their own functions.
            get =>
                    BgColorFn?.Invoke(this) ?? 
                _BgColor;
            set => AssignAndSet(ref _BgColor, value);
        }

        public Func<VVisualElement, string>? BgColorFn { get; set; }

        protected Mobile.UI.CornerRadius _CornerRadius = Mobile.UI.CornerRadius.None;

        public Mobile.UI.CornerRadius CornerRadius
        {
            get => CornerRadiusFn?.Invoke(this) ?? _CornerRadius;
            set => AssignAndSet(ref _CornerRadius, value);
        }

        public Func<VVisualElement, Mobile.UI.CornerRadius>? CornerRadiusFn { get; set; }

        public string BorderColor
        {
            get => BorderColorFn?.Invoke(this) ?? _BorderColor;
            set => AssignAndSet(ref _BorderColor, value);
        }

        public Func<VVisualElement, string>? BorderColorFn { get; set; }

        public int BorderWidth
        {
            get => BorderWidthFn?.Invoke(this) ?? _BorderWidth;
            set => AssignAndSet(ref _BorderWidth, value);
        }

        public Func<VVisualElement, int>? BorderWidthFn { get; set; }

        #endregion

        #region === Interaction ===
        /// <summary>
        /// Records the event, then sends a native call named Focus (taken from the caller name)
        /// with showKeyboard as its only parameter.
        /// </summary>
        public virtual void Focus(bool showKeyboard = true)
        {
            this.RecordUIEvent(NO_PARAM);
            QueueNativeCall(new object[] { showKeyboard });
        }


        public System.Action? Tapped { get; set; }

        //When null uses the Global settings.
        public int? TappedThrottleTimeoutMsOverride { get; set; }

        /// <summary>
        /// With no override, the throttler's default window applies; a positive override uses that
        /// many milliseconds; an override of zero or less lets every tap through. A throttled tap
        /// is neither recorded nor scheduled.
        /// </summary>
        public virtual void OnTapped()
        {
            TappedEventThrottler ??= new EventThrottler();
            if (TappedThrottleTimeoutMsOverride == null)
                if (!TappedEventThrottler.TryEnter())
                    return;

            if (TappedThrottleTimeoutMsOverride > 0)
                if (!TappedEventThrottler.TryEnter(TappedThrottleTimeoutMsOverride.Value))
                    return;

            this.RecordUIEvent(NO_PARAM);
            ScheduleInput(Tapped);
        }

        /// <summary>
        /// Created on the first tap and kept for the life of the element, so each element has its
        /// own throttle window.
        /// </summary>
        EventThrottler? TappedEventThrottler;
        #endregion

        #region === native === 

        /// <summary>
        /// Native work is skipped when no view is attached or when the root is detaching.
        /// </summary>
        protected override bool IgnoreNativeCalls => base.IgnoreNativeCalls || ((NativeView == null) || (RootLayout?.IsDetaching ?? false));
        public virtual NativeUIBatcher? Batcher => RootLayout?.Batcher;
        /// <summary>
        /// Batching applies when a batcher exists and either the caller is off the UI thread or
        /// Batcher.IsCallerOfUIThread is false; in every other case native changes are applied
        /// directly.
        /// </summary>
        protected override bool BatchNativeCalls => Batcher != null && (!VUtils.CurrentThreadIsUi || !Batcher.IsCallerOfUIThread);

        /// <summary>
        /// Does nothing when both values are null or equal, so repeated assignments queue no native
        /// work. The property name defaults to the calling property, and a change reaches the view
        /// only if SetNativeProperty at some level handles that name.
        /// </summary>
        protected void AssignAndSet<T>(ref T prop, T value, [CallerMemberName] string propName = "")
        {
            if (prop == null && value == null || prop?.Equals(value) == true)
                return;

            prop = value;
            QueueNativeSet(propName);
        }

        /// <summary>
        /// When batching, the setter is queued, and for names that PropertyNeedsLayout accepts, a
        /// layout pass is queued as well.
        /// </summary>
        protected override void QueueNativeSet(string propName)
        {
            if (BatchNativeCalls)
            {
                Batcher.QueueSetter(this, propName);
                // > force re-layout on setting certain properties
                if (PropertyNeedsLayout(propName))
                    Batcher.QueueLayout(this, propName);
            }
            else
            {
                // this setter is being called on the UI thread,
                // so probably some direct user interaction
                SetNativeProperty(propName);
            }
        }

        /// <summary>
        /// Queues a layout only when batching; on the direct path this call does nothing.
        /// </summary>
        public void QueueLayout(string propName, bool viewportOnly = false)
        {
            if (BatchNativeCalls)
                Batcher.QueueLayout(this, propName, viewportOnly);
        }

        protected virtual bool PropertyNeedsLayout(string propName)
        {
            return propName.In("Visibility", "VisibilityFn");
        }

        public void QueueNativeCall([CallerMemberName] string methodName = "")
        {
            QueueNativeCall(null, methodName);
        }

        /// <summary>
        /// Either queues the call on the batcher or invokes it at once; the method name defaults to
        /// the calling member.
        /// </summary>
        public void QueueNativeCall(object[]? parameters, [CallerMemberName] string methodName = "")
        {
            if (BatchNativeCalls)
                Batcher.QueueCall(this, parameters, methodName);
            else
                InvokeNative(parameters, methodName);
        }

        /// <summary>
        /// Null actions are dropped, and so is any action once the session has expired. If the root
        /// has an input worker the action runs on it; otherwise it runs inline on the current
        /// thread.
        /// </summary>
        public void ScheduleInput(System.Action? action)
        {
            if (action == null) return;

            if (AppConfig.Navigation.CheckSessionExpired()) return;

            if (RootLayout?.InputWorker is { } worker)
            {
                worker.Schedule(action);
            }
            else
            {
                action.Invoke();
            }
        }

        public string DebugName
        {
            get
            {
                // Example: a name of Save on a type named Button gives Save<Button>, and with no
                // name the result is just the type name.
                return Name.HasValue() ? Name + $"<{this.GetType().Name}>" : this.GetType().Name;
            }
        }

        private string? FlexFrameString
        {

            get
            {
                // A Gone element prints only Gone. Otherwise the output is x, y, w and h with up
                // to two decimals, then margins and padding when they are not empty, then v: for
                // any visibility other than Visible.
                if (Visibility == Visibility.Gone)
                    return "Gone";
                var frameString = $"x:{Flex?.Frame[0]:0.##} y:{Flex?.Frame[1]:0.##} w:{Flex?.Frame[2]:0.##} h:{Flex?.Frame[3]:0.##}";
                return frameString +
                (Flex?.Margin.Empty == false ? $" ml:{Flex.Margin.Left} mt:{Flex.Margin.Top} mr:{Flex.Margin.Right} mb:{Flex.Margin.Bottom}" : string.Empty) +
                (Flex?.Padding.Empty == false ? $" pl:{Flex.Padding.Left} pt:{Flex.Padding.Top} pr:{Flex.Padding.Right} pb:{Flex.Padding.Bottom}" : string.Empty) +
                (Visibility != Visibility.Visible ? $" v:{Visibility}" : string.Empty);

            }

        }

        public override string ToString()
        {
            // Adds d: with the first three letters of the flex direction for containers, g: when
            // grow is not 0, s: when shrink is not 1, and t: with at most 50 characters of text
            // for text controls.
            var content = this is VTextControl textControl ? textControl.Text : null;
            return $"{DebugName} {{" +
                $"{FlexFrameString}" +
                //dimension
                $"{(this is IFlexContainer ? " d:" + (Flex?.Direction.ToString()[..3]) : string.Empty)}" +
                //grow
                $"{(Flex == null || Flex.Grow != 0 ? $" g:{Flex?.Grow}" : string.Empty)}" +
                //shrink
                $"{(Flex == null || Flex.Shrink != 1 ? $" s:{Flex?.Shrink}" : string.Empty)}" +
                //tag text
                $"{(content.HasValue() ? " t:" + content.SubstringSafe(0, 50) : string.Empty)}" +
                "}";
        }

        protected virtual string DumpNativeElement()
        {
            return VUtils.DumpNative(NativeView);
        }

        /// <summary>
        /// Any exception raised while walking the tree is returned as a failure string instead of
        /// being thrown.
        /// </summary>
        public string DumpElementTree(int level = 0, bool testMode = false, bool? nativeOnly = null)
        {
            try
            {
                return DumpElementTreeInternal(level, testMode, nativeOnly);
            }
            catch (System.Exception ex)
            {
                return ("Failed, prolly due to VUI mutation (" + ex.Message + ")");
            }
        }

        public string DumpElementTreeInternal(int level = 0, bool testMode = false, bool? nativeOnly = null)
        {
            // Indents three spaces per level.
            var dump = (new string(' ', level * 3) ?? "");
            if (testMode)
            {
                dump += DebugName + $" {{{(Visibility != Visibility.Gone ? FlexFrameString ?? "" : "Gone")}}}";
            }
            else
            {
                dump += ToString();
            }
            dump += "\n";

            // When nativeOnly is null the native dump is left out; true replaces the element line
            // with it, and false appends it after the element line.
            if (nativeOnly != null)
            {
                var nativeDump = new string(' ', level * 3) + this.DumpNativeElement() + "\n";
                if (nativeOnly.Value)
                {
                    dump = nativeDump;
                }
                else
                {
                    dump += nativeDump;
                }
            }

            // Children of an element that is not Visible are not dumped.
            if (!Visible)
                return dump;

            // In test mode an image blocks the calling thread, polling every 100 ms until the file
            // loader no longer reports its file as downloading, then waits another 100 ms.
            if (testMode && this is VImage imageViewer && imageViewer.Url.HasValue())
            {
                while (Workers.FileLoader.RequestFilePath(imageViewer.Url) == "DOWNLOADING")
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(100);
            }

            level++;

            if (this is IFlexContainer container)
            {
                foreach (var element in container.Children)
                    dump += element.DumpElementTree(level, testMode, nativeOnly);
            }

            // In test mode, list view items are dumped after the container children.
            if (testMode && this is VListView vListView)
            {
                var count = 0;
                foreach (var listItem in vListView)
                {
                    dump += listItem.DumpElementTree(level, testMode, nativeOnly);
                    // To speed things up, not going to dump more than 10 list items
                    if (++count == 10)
                        break;
                }
            }


            return dump;
        }

        public string DumpElementTreeTest => DumpElementTree(0, true);

        /// <summary>
        /// Native cleanup and clearing NativeView are queued on the root context's UI thread rather
        /// than done here; nothing is queued when there is no root or context.
        /// </summary>
        public override void OnDetach()
        {
            RootLayout?.Context?.QueueOnUiThread(() =>
            {
                OnDetachNative();
                NativeView = null;
            });
            base.OnDetach();
        }

        /// <summary>
        /// Drops the links to the root and the parent before base disposal.
        /// </summary>
        public override void Dispose()
        {
            _root = null;
            _parent = null;
            base.Dispose();
        }

        #endregion

    }
}

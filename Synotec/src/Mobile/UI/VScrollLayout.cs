/*
 * A scroll container whose native view is a ScrollView, or a HorizontalScrollView when the flex
 * direction is a row. It holds one LinearLayout (_internal), and every child native view is added
 * to it. ScrollTo queues a native call; InvokeNative later runs it and posts a delayed smooth
 * scroll to the target view. A horizontal view also gets a touch handler that sets IgnoreTouches
 * on a FormActivity. _internal is dropped on detach, and RemoveNative then does nothing.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Droid.Utils;

// ReSharper disable once CheckNamespace
namespace Synotec.Mobile.UI
{
    public class VScrollLayout : VLayout, IFlexScrollContainer
    {
        LinearLayout _internal;

        public override Android.Views.View ToNative()
        {   
            // Row and RowReverse scroll horizontally; any other direction scrolls vertically.
            var isInline = Flex.Direction.In(FlexDirection.Row, FlexDirection.RowReverse);
            
            View view = isInline
                ? (View)new HorizontalScrollView(GetContext())
                {
                    // FillViewport stretches the content to at least the viewport size when it is
                    // smaller.
                    FillViewport = true,
                    ScrollBarStyle = ScrollbarStyles.OutsideOverlay,
                }
                : new ScrollView(GetContext())
                {
                    FillViewport = true,
                    ScrollBarStyle = ScrollbarStyles.OutsideOverlay,
                };

            // The inner layout wraps its content along the scroll axis and matches its parent
            // across it.
            ViewGroup.MarginLayoutParams lps = isInline
                ? new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
                : new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            _internal = new LinearLayout(GetContext())
            {
                LayoutParameters = lps
            };

            ((ViewGroup)view).AddView(_internal);

            Attach(view);
            return view;
        }

        private void OnTouch(object sender, View.TouchEventArgs e)
        {
            // IgnoreTouches stays true for every action other than Up, so it is true while a
            // gesture is in progress.
            if (GetContext() is FormActivity formActivity)
                formActivity.IgnoreTouches = e.Event.Action != MotionEventActions.Up;

            (sender as HorizontalScrollView)?.OnTouchEvent(e.Event);
        }

        protected override void AddNative(View childNative)
        {
            // Android refuses to add a view that already has a parent, so the child is first
            // removed from its old parent.
            if (childNative.Parent != null)
            {
                var parent = childNative.Parent as ViewGroup;
                parent?.RemoveView(childNative);
            }

            _internal.AddView(childNative);
        }

        protected override void RemoveNative()
        {
            // After detach _internal is null, so there is nothing to clear.
            if (_internal == null)
                return;

            _internal.RemoveAllViews();
        }

        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName))
                return true;

            var verticalScrollView = NativeView as ScrollView;
            var horizontalScrollView = NativeView as HorizontalScrollView;

            if (verticalScrollView == null && horizontalScrollView == null)
                return false;

            if (methodName == nameof(ScrollTo))
            {
                // Only a VVisualElement with a native view can be scrolled to; anything else
                // returns false.
                var parameter = parameters[0];
                var control = parameter as VVisualElement;

                if (control == null || control.NativeView == null)
                    return false;

                // The inner layout's native view is the frame for the target's offset within the
                // scrolled content.
                var inner = InnerLayout.NativeView;
                var innerScrollNative = inner as ViewGroup;

                if (innerScrollNative == null)
                    return false;

                if (verticalScrollView != null)
                {
                    // The scroll runs after a delay, and any exception inside it is swallowed, so
                    // a failed scroll does nothing.
                    verticalScrollView.PostDelayed(() =>
                    {
                        try
                        {
                            var rect = new Rect();
                            control.NativeView.GetDrawingRect(rect);
                            // Moves the target's drawing rect into the inner layout's coordinates,
                            // so rect.Top is its offset in the content.
                            innerScrollNative.OffsetDescendantRectToMyCoords(control.NativeView, rect);
                            verticalScrollView.SmoothScrollTo(0, rect.Top);
                        }
                        catch 
                        {
                        }

                    }, 200);

                    return true;
                }

                horizontalScrollView.PostDelayed(() =>
                {
                    try
                    {
                        var rect = new Rect();
                        control.NativeView.GetDrawingRect(rect);
                        innerScrollNative.OffsetDescendantRectToMyCoords(control.NativeView, rect);
                        // Centres the target horizontally. For example, left 600, width 100 and
                        // scroll width 400 give 600 - 200 + 50 = 450.
                        horizontalScrollView.SmoothScrollTo(rect.Left - (horizontalScrollView.Width / 2) + control.NativeView.Width / 2, 0);
                    }
                    catch
                    {
                    }
                }, 200);

                return true;
            }

            return false;
        }

        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            // Only a horizontal scroll view gets the touch handler, and OnDetachNative removes it.
            var horizontalScrollView = element as HorizontalScrollView;

            if (horizontalScrollView != null)
                horizontalScrollView.Touch += OnTouch;
        }

        public override void OnDetachNative()
        {
            // Cleared before the base detach, so later AddNative or RemoveNative calls no longer
            // see the old layout.
            _internal = null;

            var horizontalScrollView = NativeView as HorizontalScrollView;

            if (horizontalScrollView != null)
                horizontalScrollView.Touch -= OnTouch;

            base.OnDetachNative();
        }

        protected override string DumpNativeElement()
        {
            return VUtils.DumpNative(NativeView) + ", internal: " + VUtils.DumpNative(_internal);
        }

        public void ScrollTo(VVisualElement element)
        {
            // The target is wrapped in an array to match the parameters that InvokeNative
            // receives.
            object[] parms = new object[1];

            parms[0] = element;

            QueueNativeCall(parms, nameof(ScrollTo));
        }

        public void ToggleVerticalScrollbar()
        {
            QueueNativeCall(nameof(ToggleVerticalScrollbar));
        }

        public VLayout InnerLayout
        {
            // The first child is taken as the content layout, and it is null when that child isn't
            // a VLayout.
            get { return Children.First() as VLayout; }
        }
    }
}

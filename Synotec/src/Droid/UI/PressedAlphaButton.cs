/*
 * A button that drops to half opacity while a touch is held and returns to full opacity on release
 * or cancel, then hands every touch on to the base button so its own press and click handling
 * still run. It can also wrap itself in a FrameLayout carrying the badge container id, which takes
 * the button's slot and layout in the parent, and place a badge view at the container's top right.
 * RemoveBadge undoes that swap. Calling SetBadge again reuses the wrapper and badge instead of
 * nesting another layer.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile.UI;

namespace Synotec.Droid.UI
{
    /// <summary>
    /// Button that turns half transparent while pressed, and can carry a badge.
    /// </summary>
    public class PressedAlphaButton : Button
    {
        const float PressedAlpha = 0.5f;

        public PressedAlphaButton(Context context) : base(context)
        {
        }

        public PressedAlphaButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PressedAlphaButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Other actions, such as a move, leave alpha unchanged, so a drag stays dimmed until Up or
        /// Cancel arrives.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    Alpha = PressedAlpha;
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    Alpha = 1f;
                    break;
            }
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Wraps this button in a badge container (taking its place and layout) with the owner's
        /// badge text in a bubble at the top right.
        /// </summary>
        public void SetBadge(VBadgeButton owner)
        {
            // Checking the container id lets repeat calls reuse the existing wrapper rather than
            // wrapping the button twice.
            if (Parent is not FrameLayout container || container.Id != FendavexBadgeView.CONTAINERID)
            {
                var parent = Parent as ViewGroup;
                // The index keeps the container in the button's old position among its siblings.
                var index = parent?.IndexOfChild(this) ?? -1;
                parent?.RemoveView(this);
                // The container is given the button's original layout before the button is
                // switched to fill it, so this order matters.
                container = new FrameLayout(Context)
                {
                    Id = FendavexBadgeView.CONTAINERID,
                    LayoutParameters = LayoutParameters,
                };
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                container.AddView(this);
                parent?.AddView(container, index);
            }

            // Finds a badge view already in the container, so only one is ever added by this
            // method.
            var badge = Enumerable.Range(0, container.ChildCount).Select(container.GetChildAt).OfType<FendavexBadgeView>().FirstOrDefault();
            if (badge == null)
            {
                badge = new FendavexBadgeView(Context);
                container.AddView(badge, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Top | GravityFlags.Right));
            }
            badge.Text = owner.BadgeText;
            // Null owner colours fall back to white text on a red background.
            badge.SetTextColor((owner.BadgeFontColor ?? "#FFFFFF").ToColor());
            badge.ApplyFontStyle(owner.BadgeFontStyle);
            badge.SetBackgroundColor((owner.BadgeBgColor ?? "#FF0000").ToColor());
        }

        /// <summary>
        /// Takes the badge container away and puts this button back in its place and layout.
        /// </summary>
        public void RemoveBadge()
        {
            // A button that was never wrapped has nothing to undo.
            if (Parent is not FrameLayout container || container.Id != FendavexBadgeView.CONTAINERID)
                return;
            var parent = container.Parent as ViewGroup;
            var index = parent?.IndexOfChild(container) ?? -1;
            parent?.RemoveView(container);
            container.RemoveView(this);
            // The container still holds the button's original layout, so the button regains its
            // old size and place.
            LayoutParameters = container.LayoutParameters;
            parent?.AddView(this, index);
        }
    }
}

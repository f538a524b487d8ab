/*
 * Static helpers for Android UI code: LinearLayout parameter factories, rounded and gradient
 * background drawables, pressable gradient buttons, a custom alert dialog whose options are a list
 * of buttons, text styling and recursive enabling. Colours, font sizes and corner radii come from
 * AppConfig.Styles, and dp values are turned into pixels with the Dps extension. The button
 * helpers build their backgrounds with GetGradientBtnBackground, which is also used by
 * AlertsButtonAdapter for the dialog's option buttons.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Synotec.Mobile;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using IdentityModel.OidcClient;
using Color = Android.Graphics.Color;

namespace Synotec.Droid.Utils
{
    public static class LayoutUtils
    {
        public static LinearLayout.LayoutParams LayoutFillWidthWrapHeight()
        {
            return new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        public static LinearLayout.LayoutParams LayoutWrapWidthWrapHeight()
        {
            return new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }

        public static LinearLayout.LayoutParams LayoutFillWidthFillHeight()
        {
            return new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        /// <summary>
        /// Width is set to 0 so LinearLayout shares out horizontal space by weight; 0.3 in a row
        /// whose weights sum to 1 takes 30 percent. A value of exactly 1 keeps MatchParent, and
        /// values outside 0..1 throw.
        /// </summary>
        public static LinearLayout.LayoutParams LayoutPercWidthWrapHeight(float percWidth)
        {
            if (percWidth > 1 || percWidth < 0)
                throw new ArgumentOutOfRangeException("percWidth must be between 0 and 1");

            var layout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layout.Weight = percWidth;
            layout.Width = percWidth < 1 ? 0 : layout.Width;
            return layout;
        }

        /// <summary>
        /// Same as the width version but along the vertical axis, so it only has effect in a
        /// vertical LinearLayout.
        /// </summary>
        public static LinearLayout.LayoutParams LayoutWrapWidthPercHeight(float percHeight)
        {
            if (percHeight > 1 || percHeight < 0)
                throw new ArgumentOutOfRangeException("percHeight must be between 0 and 1");

            var layout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            layout.Weight = percHeight;
            layout.Height = percHeight < 1 ? 0 : layout.Height;
            return layout;
        }

        /// <summary>
        /// A zero-width view with weight 1 absorbs the leftover space in a horizontal LinearLayout,
        /// pushing views added after it to the far end.
        /// </summary>
        public static void AddFillSpaceView(this LinearLayout toLayout, Context context)
        {
            var fillSpaceView = new View(context);
            using (var flParams = new LinearLayout.LayoutParams(0, 1))
            {
                flParams.Weight = 1.0f;
                fillSpaceView.LayoutParameters = flParams;
                toLayout.AddView(fillSpaceView);
            }
        }

        /// <summary>
        /// Height is in pixels and must be at least 1.
        /// </summary>
        public static LinearLayout.LayoutParams LayoutWrapWidthIntHeight(int height)
        {
            if (height < 1)
                throw new ArgumentOutOfRangeException("intHeight must be > 1");

            return new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, height);
        }

        /// <summary>
        /// SetCornerRadii takes eight values, an x and a y radius for each corner in the order
        /// top-left, top-right, bottom-right, bottom-left. Repeating each value gives circular
        /// corners. Radii and border width are expected already in pixels.
        /// </summary>
        public static GradientDrawable GetCustomBackground(GradientDrawable.Orientation gradientOrientation, int[] bgColors, float radiusTopLeftDps, float radiusTopRightDps, float radiusBotRightDps, float radiusBotLeftDps, Color borderColor, int borderWidthDps)
        {
            var gd = new GradientDrawable(gradientOrientation, bgColors);
            gd.SetCornerRadii(new[] { radiusTopLeftDps, radiusTopLeftDps, radiusTopRightDps, radiusTopRightDps, radiusBotRightDps, radiusBotRightDps, radiusBotLeftDps, radiusBotLeftDps });
            gd.SetStroke(borderWidthDps, borderColor);
            return gd;
        }

        public static GradientDrawable GetCustomBackground(int[] bgColors, Synotec.Mobile.UI.CornerRadius corner, Color borderColor, int borderWidth)
        {
            return GetCustomBackground(GradientDrawable.Orientation.TopBottom, bgColors, corner.TopLeft.Dps(), corner.TopRight.Dps(), corner.BottomRight.Dps(), corner.BottomLeft.Dps(), borderColor, borderWidth.Dps());
        }

        /// <summary>
        /// Passing one colour twice gives a two-stop gradient with both stops equal, which is a
        /// solid fill.
        /// </summary>
        public static GradientDrawable GetCustomBackground(int bgColor, Synotec.Mobile.UI.CornerRadius corner, Color borderColor, int borderWidth)
        {
            return GetCustomBackground(new[] {bgColor, bgColor}, corner, borderColor, borderWidth);
        }

        public static StateListDrawable GetGradientBtnBackground(Color baseColor, Synotec.Mobile.UI.CornerRadius radius)
        {
            return GetGradientBtnBackground(baseColor, radius.TopLeft.Dps(), radius.TopRight.Dps(), radius.BottomRight.Dps(), radius.BottomLeft.Dps());
        }

        /// <summary>
        /// The normal state shades from baseColor at the top to 75 percent of it at the bottom,
        /// with a 1dp border in the darker colour. For example, (200,100,40) gives (150,75,30). The
        /// Flat theme drops the border and the darkening, so the fill is solid. The pressed state
        /// is solid baseColor with twice the border width, which is 0 under Flat.
        /// </summary>
        private static StateListDrawable GetGradientBtnBackground(Color baseColor, float radiusTopLeftDps, float radiusTopRightDps, float radiusBotRightDps, float radiusBotLeftDps)
        {
            int red = baseColor.R;
            int green = baseColor.G;
            int blue = baseColor.B;

            if (baseColor != Color.Transparent)
            {
                red = (int)(red * 0.75);
                green = (int)(green * 0.75);
                blue = (int)(blue * 0.75);
            }

            int strokeWidthDps = 1.Dps();
            if (AppConfig.Styles.UI_Theme == Mobile.Abstraction.AppTheme.Flat)
            {
                strokeWidthDps = 0;
                red = baseColor.R;
                green = baseColor.G;
                blue = baseColor.B;
            }

            // An ARGB of 0 is fully transparent black, and in that case the darker colour and
            // border are made transparent too.
            int baseColorArgb = baseColor.ToArgb();
            var color = baseColorArgb == 0 ? Color.Transparent : Color.Argb(255, red, green, blue);
            int[] bgColors = { baseColorArgb, color };
            GradientDrawable shape = GetCustomBackground(GradientDrawable.Orientation.TopBottom, bgColors, radiusTopLeftDps, radiusTopRightDps, radiusBotRightDps, radiusBotLeftDps, color, strokeWidthDps);
            GradientDrawable pressedShape = GetCustomBackground(GradientDrawable.Orientation.TopBottom, new[] { baseColorArgb, baseColorArgb }, radiusTopLeftDps, radiusTopRightDps, radiusBotRightDps, radiusBotLeftDps, color, strokeWidthDps * 2);

            var stateListDrawable = new StateListDrawable();
            // StateListDrawable uses the first state set that matches, and the empty set matches
            // everything, so it must be added last.
            stateListDrawable.AddState(new[] { Android.Resource.Attribute.StatePressed }, pressedShape);
            stateListDrawable.AddState(new int[] { }, shape);

            return stateListDrawable;
        }

        public static AlertDialog GetCustomDialog(Context context, string title, string message, System.Collections.Generic.List<string> options, EventHandler<DialogClickEventArgs> handler)
        {
            // Uses the platform's default alert dialog icon attribute.
            return GetCustomDialog(context, title, message, options, Android.Resource.Attribute.AlertDialogIcon, handler);
        }

        /// <summary>
        /// The dialog is not cancelable, so it closes only through the caller's handler or code.
        /// Clicking an option passes its list position, which is also its index in options, as
        /// DialogClickEventArgs.Which. An empty message shrinks the message view to 5dp instead of
        /// hiding it.
        /// </summary>
        public static AlertDialog GetCustomDialog(Context context, string title, string message, System.Collections.Generic.List<string> options, int iconResId, EventHandler<DialogClickEventArgs> handler)
        {
            var builder = new AlertDialog.Builder(context);
            // SetIconAttribute takes a theme attribute id, not a drawable resource id.
            builder.SetIconAttribute(iconResId);
            builder.SetTitle(title);
            builder.SetCancelable(false);
            var adapter = new AlertsButtonAdapter(context, options.ToArray());
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.FormAlertDialog, null);
            var titleView = view.FindViewById<TextView>(Resource.Id.alert_title);
            if (titleView != null)
            {
                titleView.Gravity = GravityFlags.CenterHorizontal;
            }

            TextView messageTextView = view.FindViewById<TextView>(Resource.Id.alert_message);
            if (string.IsNullOrEmpty(message))
            {
                messageTextView.SetHeight(5.Dps());
            }
            else
            {
                messageTextView.Text = message;
            }

            ListView choiceList = view.FindViewById<ListView>(Resource.Id.alert_options);
            choiceList.Adapter = adapter;
            choiceList.ChoiceMode = ChoiceMode.Single;
            choiceList.DividerHeight = 0;
            choiceList.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>((sender, e) =>
            {
                handler(sender, new DialogClickEventArgs(e.Position));
            });
            // A transparent selector hides the list's own highlight, so only the buttons show a
            // pressed state.
            choiceList.Selector = new ColorDrawable(Color.Transparent);
            builder.SetView(view);
            return builder.Create();
        }
        /// <summary>
        /// Button in the default button colour; padding in px, -1 for the size's default.
        /// </summary>
        public static Button GetGradientButton(this Context context, bool isSmall, int padding = -1)
        {
            return GetGradientButton(context, AppConfig.Styles.Color_DefaultBtnBg.ToColor(), isSmall, padding);
        }

        public static Button GetGradientButton(this Context context, bool isSmall, Color textColor)
        {
            return GetGradientButton(context, AppConfig.Styles.Color_DefaultBtnBg.ToColor(), isSmall, textColor);
        }

        /// <summary>
        /// The text colour is set after the base builder has set white, so it replaces it.
        /// </summary>
        public static Button GetGradientButton(this Context context, Color baseColor, bool isSmall, Color textColor)
        {
            var button = GetGradientButton(context, baseColor, isSmall);
            button.SetTextColor(textColor);
            return button;
        }

        /// <summary>
        /// Pressable button with the gradient background of baseColor, white bold text in the
        /// small or medium size, and 5dp margins.
        /// </summary>
        public static Button GetGradientButton(this Context context, Color baseColor, bool isSmall = false, int padding = -1)
        {
            var button = new Synotec.Droid.UI.PressedAlphaButton(context);
            button.Background = GetGradientBtnBackground(baseColor, AppConfig.Styles.CornersAll);
            button.SetTextColor(Color.White);
            button.SetTypeface(null, TypefaceStyle.Bold);
            button.SetTextSize(Android.Util.ComplexUnitType.Dip, isSmall ? AppConfig.Styles.FontSize_S : AppConfig.Styles.FontSize_M);
            // The default padding is 4dp vertical and 8dp horizontal when small, 8dp and 12dp
            // otherwise. An explicit padding is in pixels and replaces only the vertical value.
            var vertical = padding >= 0 ? padding : (isSmall ? 4 : 8).Dps();
            var horizontal = (isSmall ? 8 : 12).Dps();
            button.SetPadding(horizontal, vertical, horizontal, vertical);
            var layout = LayoutWrapWidthWrapHeight();
            layout.SetMargins(5.Dps(), 5.Dps(), 5.Dps(), 5.Dps());
            button.LayoutParameters = layout;
            return button;
        }

        /// <summary>
        /// Colour, size (mediumSize shifted by offset for large and small) and decoration of a
        /// design style; without a style only the size.
        /// </summary>
        public static void ApplyStyling(this TextView view, Synotec.Common.ServiceModel.Screens.ScreenDesignFontStyle style, int mediumSize, int offset)
        {
            view.SetTextSize(Android.Util.ComplexUnitType.Dip, style.ToTextSize(mediumSize, offset));
            if (style == null)
                return;
            if (!string.IsNullOrEmpty(style.Color))
                view.SetTextColor(style.Color.ToColor());
            view.ApplyFontStyle(style.ToVTextStyle());
        }

        /// <summary>
        /// Depth-first: the view is set before its children, and every descendant of a ViewGroup
        /// gets the same state.
        /// </summary>
        public static void SetEnabledRecurse(View view, bool enabled)
        {
            view.Enabled = enabled;
            var viewGroup = view as ViewGroup;
            if (viewGroup != null)
            {
                for (int i = 0; i < viewGroup.ChildCount; i++)
                {
                    SetEnabledRecurse(viewGroup.GetChildAt(i), enabled);
                }
            }
        }
    }
}

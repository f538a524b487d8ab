/*
 * Wraps an Android TextView as a label. It defaults to the app's medium font size and dark text
 * color, and it measures itself only when it has text. Shared text properties go through the
 * VTextControl base class. This class adds only optional web-link detection, with links shown in
 * the hyperlink color from VirtualUI.S.
 */
using System;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Runtime.CompilerServices;
using Android.Text.Util;
using Android.Content.Res;

namespace Synotec.Mobile.UI
{
    public class VLabel : VTextControl
    {
        public override View ToNative()
        {
            var view = new TextView(GetContext());
            Attach(view, false);
            return view;
        }

        /// <summary>
        /// The base class handles the shared text properties first. Only "RenderHyperlinks" is
        /// handled here. Any other name, or a missing TextView, gives false.
        /// </summary>
        public override bool SetNativeProperty([CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;

            var view = NativeView as TextView;
            if (view is null)
                return false;

            if (propertyName == "RenderHyperlinks")
            {
                // When hyperlinks are off, the mask goes back to default(MatchOptions), so no
                // links are detected, and links stop being clickable.
                view.AutoLinkMask = RenderHyperlinks ? MatchOptions.WebUrls : default(MatchOptions);
                view.LinksClickable = RenderHyperlinks;

                if (RenderHyperlinks)
                {
                    // All four state sets map to the same color. Whichever state matches, links
                    // keep the hyperlink color, whether enabled, disabled, checked or unchecked.
                    int[][] states = new int[][]
                     {
                          new int[] { global::Android.Resource.Attribute.StateEnabled }, // enabled
                          new int[] {-global::Android.Resource.Attribute.StateEnabled},  // disabled
                          new int[] {-global::Android.Resource.Attribute.StateChecked},  // unchecked
                          new int[] { global::Android.Resource.Attribute.StateChecked}   // checked
                     };

                    int[] colors = new int[]
                    {
                            DroidUtils.ToColor(VirtualUI.S.Color_Hyperlink),
                            DroidUtils.ToColor(VirtualUI.S.Color_Hyperlink),
                            DroidUtils.ToColor(VirtualUI.S.Color_Hyperlink),
                            DroidUtils.ToColor(VirtualUI.S.Color_Hyperlink)
                    };

                    var linkColor = new ColorStateList(states, colors);
                    view.SetLinkTextColor(linkColor);
                }
                return true;
            }

            return false; 
        }

        /// <summary>
        /// The defaults go into the backing fields directly, so the constructor does not go through
        /// the property setters.
        /// </summary>
        public VLabel()
        {
            _FontSize = AppConfig.Styles.FontSize_M;
            _FontColor = AppConfig.Styles.Color_TextDark;
            SelfSize = new FlexEngine.SelfSizeDelegate(SelfSizeLabel);
        }

        public VLabel(string name) : this()
        {
            Name = name;
        }

        protected void SelfSizeLabel(ref float w, ref float h)
        {
            // A label with no text keeps whatever size it was given and skips text measuring.
            if (Text.HasValue() == false)
                return;

            SelfSizeTextControl(ref w, ref h);
        }

        /// <summary>
        /// This is an auto-property, so assigning it does not go through AssignAndSet. The TextView
        /// changes only when SetNativeProperty is called with "RenderHyperlinks".
        /// </summary>
        public bool RenderHyperlinks { get; set; }

        /// <summary>
        /// A null argument keeps the current value. visible is applied after visibility, so when
        /// both are given, visible decides the result.
        /// </summary>
        public VLabel Set(string text = null, string fontColor = null, FontStyle? fontStyle = null, int? fontSize = null,
                          string bgColor = null,
                          Func<VControl,bool> enabledFn = null,
                          Func<VTextControl, string> textFn = null,
                          bool? visible = null,
                          Func<VVisualElement, bool> visibleFn = null,
                          Visibility? visibility = null,
                          bool? excluded = null,
                          int? minLines = null, int? maxLines = null, Action tapped = null, int? index = null,
                          bool? hyperlinks = null
                       )
        {
            this.Text = text ?? this._Text;
            this.TextFn = textFn ?? this.TextFn;
            this.BgColor = bgColor ?? this._BgColor;
            this.FontColor = fontColor ?? this._FontColor;
            this.FontStyle = fontStyle ?? this._FontStyle;
            this.FontSize = fontSize ?? this._FontSize;
            this.EnabledFn = enabledFn ?? this.EnabledFn;
            this.Visibility = visibility ?? this._Visibility;
            this.Visibility = visible.HasValue ? visible.Value.ToVisibility() : this._Visibility;
            this.VisibleFn = visibleFn ?? this.VisibleFn;
            this.Excluded = excluded ?? this.Excluded;
            this.MinLines = minLines ?? this.MinLines;
            this.MaxLines = maxLines ?? this.MaxLines;
            this.Tapped = tapped ?? this.Tapped;
            this.Index = index ?? this.Index;
            this.RenderHyperlinks = hyperlinks ?? this.RenderHyperlinks;
            return this;
        }
    }
}

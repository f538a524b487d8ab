/*
 * Draws a plain Android View whose only painted property is its background color, which defaults
 * to "#FFFFFF". The color is applied once when the view is created, and again through
 * SetNativeProperty each time "BgColor" is reported.
 */
using Android.Views;
using Synotec.Droid.Utils;
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using FlexEngineExtensions;

namespace Synotec.Mobile.UI
{
    public class VDivider : VVisualElement
    {
        /// <summary>
        /// The background is painted before Attach, so the new view shows the color even before any
        /// property update runs.
        /// </summary>
        public override View ToNative()
        {
            var view = new View(GetContext());

            view.SetBackgroundColor(DroidUtils.ToColor(this.BgColor));
            Attach(view, false);
            return view;
        }
        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, false);
            // Only the properties that changed are pushed to the native view here; the base class
            // handles the rest.
            UpdateUI(updateAllProps: false);
        }

        /// <summary>
        /// The base class gets the first chance at every property. Only "BgColor" is handled here.
        /// Any other name, or a missing native view, gives false.
        /// </summary>
        public override bool SetNativeProperty([CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;

            var view = NativeView;
            if (view is null)
                return false;

            if (propertyName == "BgColor")
            {
                view.SetBackgroundColor(DroidUtils.ToColor(BgColor));
                return true;
            }

            return false;
        }

        public VDivider() 
        { 
            _BgColor = "#FFFFFF"; 
        }
        public VDivider(string name) : this()
        {
            Name = name;
        }
        /// <summary>
        /// A null argument keeps the current value, so callers pass only what they want to change.
        /// </summary>
        public void Set(bool? visible = null, Func<VVisualElement, bool> visibleFn = null)
        {
            this.Visible = visible ?? this.Visible;
            this.VisibleFn = visibleFn ?? this.VisibleFn;
        }
    }
}

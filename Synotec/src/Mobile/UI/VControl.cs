/*
 * The base for interactive controls. It adds Enabled (overridable by EnabledFn), Index and Data,
 * and applies Enabled and BgColor to the native view. Padding is converted to dp for the native
 * view. A Focus request made before the control is attached is remembered and replayed at the end
 * of Attach, after UpdateUI.
 */
using System;
using Synotec.Common.Utils;
using Android.Views;
using Android.Graphics;
using Synotec.Droid.Utils;

namespace Synotec.Mobile.UI
{
    public abstract class VControl : VVisualElement
    {
        bool _focusOnAttach;

        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            // The native view is brought up to date before any pending focus is applied.
            UpdateUI();

            if (_focusOnAttach)
                Focus();
        }

        public override void SetNativePadding()
        {   
            var native = NativeView;

            // Each side is converted to dp and then truncated to an int pixel count.
            native?.SetPadding((int)Flex.Padding.Left.Dps(), (int)Flex.Padding.Top.Dps(), (int)Flex.Padding.Right.Dps(), (int)Flex.Padding.Bottom.Dps());
        }

        public override bool SetNativeProperty(string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;

            switch (propertyName)
            {
                case nameof(Enabled):
                    NativeView.Enabled = Enabled;
                    return true;
                case nameof(BgColor):
                    NativeView.SetBackgroundColor(BgColor.ToColor());
                    return true;
            }

            return false;
        }

        public VControl()
        {
            // Index starts at -1, and controls start enabled.
            Index = -1;
            _Enabled = true;
        }

        public string Data { get; set; }

        public int Index { get; set; }

        protected bool _Enabled;
        public bool Enabled
        {
            get
            {
                // While EnabledFn is set, it decides the value and the stored _Enabled is ignored.
                if (EnabledFn != null)
                    return EnabledFn(this);

                return _Enabled;
            }
            set
            {
                AssignAndSet(ref _Enabled, value);
            }
        }

        public Func<VControl, bool> EnabledFn { get; set; }

        public override void Focus(bool showKeyboard = true)
        {
            if (!IsAttached)
            {
                // Before attachment, focus is only remembered; Attach calls Focus again once a
                // native view exists.
                _focusOnAttach = true;
                return;
            }

            if (IgnoreNativeCalls)
                return;

            // The flag is cleared only on this path, after the IgnoreNativeCalls check.
            _focusOnAttach = false;

            base.Focus(showKeyboard);
        }
    }
}

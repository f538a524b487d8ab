/*
 * Wraps a native SKDrawView as an image-cropping surface: it shows a background image from
 * DrawBgPath, lets the crop area be reset, and saves the cropped result. ToNative builds the view,
 * and Attach listens for its crop-save completion, which OnCropSaveCompleted passes to the
 * CropSaveCompleted callback together with the MethodResult. SaveCropImage and ResetCropArea reach
 * the native view by name through InvokeNative. BgColor and DrawBgPath changes go through
 * SetNativeProperty.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Droid.UI;
using Synotec.Droid.Utils;

namespace Synotec.Mobile.UI
{
    public class VDrawView : VControl
    {
        public VDrawView() { }

        public VDrawView(string name) : this()
        {
            Name = name;
        }

        private string _DrawBgPath;
        public string DrawBgPath
        {
            // When DrawBgPathFn is set, it overrides the stored path on every read, including the
            // read in SetNativeProperty.
            get { return DrawBgPathFn != null ? DrawBgPathFn(this) : _DrawBgPath; }
            set { this.AssignAndSet(ref _DrawBgPath, value); }
        }
        public Func<VDrawView, string> DrawBgPathFn { get; set; }

        private void HandleCropSaveCompleted(object sender, MethodResult saveResult)
        {
            OnCropSaveCompleted(saveResult);
        }


        public override Android.Views.View ToNative()
        {
            var canvas = new SKDrawView(GetContext());
            Attach(canvas);
            return canvas;
        }

        public override void Attach(Android.Views.View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            UpdateUI();

            // element must be an SKDrawView, because the cast result is used without a null check.
            var canvasView = element as SKDrawView;
            canvasView.CropSaveCompleted += HandleCropSaveCompleted;
        }

        /// <summary>
        /// Dispatched directly on the UI thread instead of through QueueNativeCall. The outcome
        /// arrives later through CropSaveCompleted, not as a return value.
        /// </summary>
        public void SaveCropImage(string toPath)
        {
            RootLayout?.Context?.QueueOnUiThread(() => InvokeNative(new object[] { toPath }, "SaveCropImage"));
        }

        public void ResetCropArea()
        {
            // Queued, and carried out by InvokeNative once the call is dispatched.
            QueueNativeCall("ResetCropArea");
        }

        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName))
                return true;

            var androidControl = NativeView as SKDrawView;
            if (androidControl == null)
                return false;

            switch (methodName)
            {
                case "SaveCropImage":
                    // A missing or non-string path passes null to the native save.
                    androidControl.SaveCropImage(parameters[0] as string);
                    return true;
                case "ResetCropArea":
                    androidControl.ResetCropArea();
                    return true;
                default:
                    return false;
            }
        }

        public override bool SetNativeProperty([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;

            var androidControl = NativeView as SKDrawView;
            if (androidControl == null)
                return false;

            switch (propertyName)
            {
                case "BgColor":
                    androidControl.SetBackgroundColor(DroidUtils.ToColor(BgColor));
                    return true;
                case "DrawBgPath":
                    // An empty path leaves the current image in place.
                    if (DrawBgPath.HasValue())
                        androidControl.SetImage(DrawBgPath);
                    return true;
            }

            return false;
        }

        public override void OnDetachNative()
        {
            var canvasView = NativeView as SKDrawView;
            if (canvasView != null)
                canvasView.CropSaveCompleted -= HandleCropSaveCompleted;

            base.OnDetachNative();
        }

        /// <summary>
        /// Any argument left null keeps the current value, so only the settings passed are changed.
        /// </summary>
        public VDrawView Set(
            string bgColor = null,
            bool? excluded = null,
            string drawBgPath = null,
            Func<VControl, bool> enabledFn = null,
            bool? visible = null,
            Func<VVisualElement, bool> visibleFn = null,
            Func<VDrawView, string> drawBgPathFn = null,
            bool? enabled = null,
            string borderColor = null,
            int? borderWidth = null,
            Action<VDrawView, MethodResult> cropSaveCompleted = null)
        {
            BgColor = bgColor ?? _BgColor;
            Enabled = enabled ?? Enabled;
            EnabledFn = enabledFn ?? EnabledFn;
            this.Visibility = visible.HasValue ? VUtils.ToVisibility(visible.Value) : _Visibility;
            VisibleFn = visibleFn ?? VisibleFn;
            Excluded = excluded ?? Excluded;
            DrawBgPath = drawBgPath ?? DrawBgPath;
            DrawBgPathFn = drawBgPathFn ?? DrawBgPathFn;
            EnabledFn = enabledFn ?? EnabledFn;
            BorderColor = borderColor ?? BorderColor;
            BorderWidth = borderWidth ?? BorderWidth;
            CropSaveCompleted = cropSaveCompleted ?? CropSaveCompleted;
            return this;
        }

        public Action<VDrawView, MethodResult> CropSaveCompleted { get; set; }
        /// <summary>
        /// Invoked at once on the thread that raised the native event, without RecordUIEvent or
        /// ScheduleInput.
        /// </summary>
        public virtual void OnCropSaveCompleted(MethodResult saveResult)
        {
            CropSaveCompleted?.Invoke(this, saveResult);
        }
    }
}

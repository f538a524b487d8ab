/*
 * Wraps a native DrawView as a drawing surface with a stroke colour, a background image or icon,
 * and annotation placement. ToNative builds the view from DrawBgPath and StrokeColor, and Attach
 * hooks its touch, stroke-colour and draw-update events. Commands such as Clear, PickColor and the
 * annotation calls queue a named native call that InvokeNative later dispatches, and they keep
 * IsAnnotating in step with what was requested. Property changes reach the native view through
 * SetNativeProperty, where Icon takes priority over DrawBgPath as the background image. Draw
 * updates are forwarded on the UI thread to OnDrawingUpdated, which can save the image before
 * scheduling the DrawingUpdated callback.
 */
using System;
using System.Drawing;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid;
using Synotec.Droid.Activities;
using Synotec.Droid.UI;
using Synotec.Droid.Utils;
using Synotec.Mobile.Workers;

namespace Synotec.Mobile.UI
{
    public class VDrawCanvas : VControl
    {
        /// <summary>
        /// Set to true by the AddAnnotation calls and to false by Clear, CommitAnnotation,
        /// CancelAnnotation and SaveImage. It tracks requests as they are made, not the state of
        /// the native view.
        /// </summary>
        public bool IsAnnotating { get; set; }

        /// <summary>
        /// Holds "#RRGGBB" text when it comes from HandleStrokeColorChanged. It is passed to the
        /// native view only when ToNative runs.
        /// </summary>
        public string StrokeColor { get; set; }

        public VDrawCanvas() { }

        public VDrawCanvas(string name)
        {
            Name = name;
        }

        public override Android.Views.View ToNative()
        {
            var canvas = new DrawView(GetContext(), DrawBgPath, null, StrokeColor);
            Attach(canvas);
            return canvas;
        }

        public override void Attach(Android.Views.View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            UpdateUI();

            // element must be a DrawView, because the cast result is used without a null check.
            var canvas = element as DrawView;
            canvas.Touch += OnTouch;
            canvas.StrokeColorChanged += HandleStrokeColorChanged; 
            // DrawUpdate is subscribed whether or not DrawingUpdated is set yet, so a handler
            // assigned later through Set still receives draw updates on this view.
            canvas.DrawUpdate += HandleDrawUpdate;
        }

        private string _DrawBgPath;
        public string DrawBgPath
        {
            // When DrawBgPathFn is set, it overrides the stored path on every read, and the value
            // given to the setter is not returned.
            get { return DrawBgPathFn != null ? DrawBgPathFn(this) : _DrawBgPath; }
            set { this.AssignAndSet(ref _DrawBgPath, value); }
        }
        public Func<VDrawCanvas, string> DrawBgPathFn { get; set; }

        private string _Icon;
        public string Icon
        {
            get { return IconFn != null ? IconFn(this) : _Icon; }
            set { this.AssignAndSet(ref _Icon, value); }
        }
        public Func<VDrawCanvas, string> IconFn { get; set; }

        private bool _InStretchMode;
        public bool InStretchMode
        {
            get { return _InStretchMode; }
            set { this.AssignAndSet(ref _InStretchMode, value); }
        }

        /// <summary>
        /// When this is set and a DrawingUpdated callback exists, each drawing update saves the
        /// canvas image to this path (see OnDrawingUpdated).
        /// </summary>
        public string SaveFilePathOnDrawingUpdated { get; set; }

        private void HandleStrokeColorChanged(object sender, ColorChangedEventArgs args)
        {
            // Example: a colour with R=255, G=128 and B=0 becomes "#FF8000". Alpha is dropped.
            StrokeColor = string.Format("#{0:X2}{1:X2}{2:X2}", args.Color.R, args.Color.G, args.Color.B);

            // Runs on the current activity's UI thread and without RecordUIEvent, unlike
            // OnColorChanged.
            DroidUtils.CurrentActivity.RunOnUiThread(() => ColorChanged?.Invoke(this));
        }

        void OnTouch(object sender, View.TouchEventArgs e)
        {
            // While a stroke is in progress the form ignores touches so it does not scroll; it
            // releases them on Up or when the system cancels the stroke.
            var formActivity = GetContext() as FormActivity;
            if (formActivity != null)
                formActivity.IgnoreTouches = e.Event.Action != MotionEventActions.Up && e.Event.Action != MotionEventActions.Cancel;

            (sender as DrawView).OnTouch(sender as View, e.Event);
        }

        private void HandleDrawUpdate(object sender, EventArgs e)
        {
            var canvas = NativeView as DrawView;
            // Updates are forwarded only after the native view reports that drawing actually
            // occurred.
            if (canvas != null && canvas.DrawOccurred)
            {
                DroidUtils.CurrentActivity.RunOnUiThread(() => OnDrawingUpdated());
            }
        }

        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName))
                return true;

            var androidControl = NativeView as DrawView;
            if (androidControl == null)
                return false;

            switch (methodName)
            {
                case "Clear":
                    // The first parameter is parsed as a boolean from its text. A missing or
                    // unparsable value clears the canvas without clearing the background.
                    androidControl.ClearCanvas(parameters[0]?.ToString().ToBoolOrNull() ?? false);
                    return true;
                case "PickColor":
                    // Expects a title and then a colour string, in the order PickColor builds
                    // them.
                    androidControl.PickColor(parameters[0] as string, DroidUtils.ToColor(parameters[1] as string));
                    return true;
                case "SaveImage":
                    // Reads the target path from index 0 and the size from index 2, matching the {
                    // toPath, fromPath, resizeTo } array built by SaveImage. Index 1 is not read.
                    androidControl.SaveImage(parameters[0] as string, parameters[2] as int?);
                    return true;
                case "AddAnnotationImage":
                    var anno = parameters[0] as VImage;
                    // anno must be a VImage. Its icon image is tinted with IconTint, and the icon
                    // name is passed along with the image.
                    androidControl.AddAnnotation(DroidImageLoader.GetIconImage(anno.Icon, overrideColor: DroidUtils.ToColor(anno.IconTint)), anno.Icon);
                    return true;
                case "AddAnnotationText":
                    // A null parameter, or one that is not a VLabel, passes null text.
                    androidControl.AddAnnotationText((parameters[0] as VLabel)?.Text);
                    return true;
                case "CommitAnnotation":
                    androidControl.CommitAnnotation();
                    return true;
                case "CancelAnnotation":
                    androidControl.RemoveAnnotation();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// IsAnnotating is cleared at once, even though the clear itself runs later when the queued
        /// call is dispatched.
        /// </summary>
        public void Clear(bool clearBg = false)
        {
            QueueNativeCall(new object[] { clearBg }, "Clear");
            IsAnnotating = false;
        }

        public void PickColor(string title, string selectedColor)
        {
            var args = new[] { title, selectedColor };
            QueueNativeCall(args, "PickColor");
        }

        public void AddAnnotationImage(VImage anno)
        {

            var args = new[] { anno };
            QueueNativeCall(args, "AddAnnotationImage");
            IsAnnotating = true;
        }
        public void AddAnnotationText(VLabel text)
        {

            var args = new[] { text };
            QueueNativeCall(args, "AddAnnotationText");
            IsAnnotating = true;
        }

        public void CommitAnnotation()
        {
            QueueNativeCall("CommitAnnotation");
            IsAnnotating = false;
        }

        public void CancelAnnotation()
        {
            QueueNativeCall("CancelAnnotation");
            IsAnnotating = false;
        }

        /// <summary>
        /// Unlike the other commands, this calls InvokeNative on the UI thread rather than going
        /// through QueueNativeCall. Nothing runs when there is no root layout or context.
        /// </summary>
        public void SaveImage(string toPath, string fromPath = null, int? resizeTo = null)
        {
            RootLayout?.Context?.QueueOnUiThread(() => InvokeNative(new object[] { toPath, fromPath, resizeTo }, "SaveImage"));
            IsAnnotating = false;
        }

        /// <summary>
        /// Pushes one changed property to the DrawView, named by the calling member. Returns false
        /// for an unknown name or while no DrawView is attached.
        /// </summary>
        public override bool SetNativeProperty([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;

            var androidControl = NativeView as DrawView;
            if (androidControl == null)
                return false;

            switch (propertyName)
            {
                case "BgColor":
                    androidControl.SetBackgroundColor(DroidUtils.ToColor(BgColor));
                    return true;
                case "Icon":
                    // Icon takes priority: a non-empty Icon is resolved through FileLoader to a
                    // custom icon path when one exists.
                    if (Icon.HasValue())
                        androidControl.UpdateImage(FileLoader.GetCustomIconPathIfExists(Icon));
                    return true;
                case "DrawBgPath":
                    // DrawBgPath is applied only when no Icon is set, so a DrawBgPath change does
                    // not replace an icon background.
                    if (!Icon.HasValue() && DrawBgPath.HasValue())
                        androidControl.UpdateImage(DrawBgPath);
                    return true;
                case "InStretchMode":
                    androidControl.InStretchMode = InStretchMode;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Any argument left null keeps the current value, so only the settings passed are changed.
        /// </summary>
        public VDrawCanvas Set(
            string bgColor = null,
            bool? excluded = null,
            string drawBgPath = null,
            Func<VControl, bool> enabledFn = null,
            bool? visible = null,
            Func<VVisualElement, bool> visibleFn = null,
            Func<VDrawCanvas, string> drawBgPathFn = null,
            Action<VDrawCanvas> colorChanged = null,
            Func<VDrawCanvas, string> iconFn = null,
            string strokeColor = null,
            Action<VDrawCanvas> drawingUpdated = null,
            bool? enabled = null,
            string borderColor = null,
            int? borderWidth = null,
            string saveFilePathOnDrawingUpdated = null)
        {
            BgColor = bgColor ?? _BgColor;
            Enabled = enabled ?? Enabled;
            EnabledFn = enabledFn ?? EnabledFn;
            this.Visibility = visible.HasValue ? VUtils.ToVisibility(visible.Value) : _Visibility;
            VisibleFn = visibleFn ?? VisibleFn;
            Excluded = excluded ?? Excluded;
            // Reads through the getter, so when DrawBgPathFn is already set, its current result is
            // stored back into the backing field.
            DrawBgPath = drawBgPath ?? DrawBgPath;
            DrawBgPathFn = drawBgPathFn ?? DrawBgPathFn;
            IconFn = iconFn ?? IconFn;
            StrokeColor = strokeColor ?? StrokeColor;
            DrawingUpdated = drawingUpdated ?? DrawingUpdated;
            EnabledFn = enabledFn ?? EnabledFn;
            BorderColor = borderColor ?? BorderColor;
            BorderWidth = borderWidth ?? BorderWidth;
            ColorChanged = colorChanged ?? ColorChanged;
            SaveFilePathOnDrawingUpdated = saveFilePathOnDrawingUpdated ?? SaveFilePathOnDrawingUpdated;
            return this;
        }

        public Action<VDrawCanvas> DrawingUpdated { get; set; }
        /// <summary>
        /// Does nothing, not even the save, while no DrawingUpdated callback is set.
        /// </summary>
        public virtual void OnDrawingUpdated()
        {
            if (DrawingUpdated != null)
            {
                if (SaveFilePathOnDrawingUpdated.HasValue())
                {
                    // The save is queued on the UI thread through SaveImage, and it is requested
                    // before the callback is scheduled.
                    SaveImage(SaveFilePathOnDrawingUpdated);
                }

                ScheduleInput(() => DrawingUpdated?.Invoke(this));
            }
        }

        public Action<VDrawCanvas> ColorChanged { get; set; }
        /// <summary>
        /// Records the colour, stores it as StrokeColor and schedules ColorChanged as input.
        /// </summary>
        public virtual void OnColorChanged(string color)
        {
            RecordUIEvent(color);
            StrokeColor = color;
            if (ColorChanged != null)
                ScheduleInput(() => ColorChanged?.Invoke(this));
        }

        /// <summary>
        /// Removes the three subscriptions made in Attach before the base detach runs.
        /// </summary>
        public override void OnDetachNative()
        {
            var canvas = NativeView as DrawView;
            if (canvas != null)
            {
                canvas.Touch -= OnTouch;
                canvas.DrawUpdate -= HandleDrawUpdate;
                canvas.StrokeColorChanged -= HandleStrokeColorChanged;
            }
            base.OnDetachNative();
        }
    }
}

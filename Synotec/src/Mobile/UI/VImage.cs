/*
 * Shows an image from one of three sources, ranked Icon first, then Path, then Url. A higher
 * source always hides the lower ones. SetNativeProperty walks down this ranking by calling itself
 * with the next property name. SelfSizeImage gives FlexEngine an intrinsic size: a square icon
 * size, or the image file's pixel size scaled to whatever width or height is already known. File
 * sizes are held in a static cache keyed by file path. Each public property returns its Fn
 * delegate's result when one is set, and otherwise its stored field.
 */
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using Android.Graphics;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Android.Widget;
using Android.Content;
using Android.Views;

namespace Synotec.Mobile.UI
{
    public class VImage : VVisualElement
    {
        public override View ToNative()
        {
            var view = new ImageView(GetContext());
            Attach(view, false);
            return view;
        }

        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);
            UpdateUI(updateAllProps: false);
        }

        /// <summary>
        /// Fall-through example: Icon and Path are empty and Url is set. A change to "Icon" calls
        /// SetNativeProperty("Path"), which calls SetNativeProperty("Url"), which then loads the
        /// drawable from the Url.
        /// </summary>
        public override bool SetNativeProperty([CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;

            var view = NativeView as ImageView;
            if (view is null)
                return false;

            // When all three sources are empty, the image is cleared and true is returned for any
            // property name the base class did not handle, including names that have nothing to do
            // with images.
            if (Icon.HasValue() == false && Path.HasValue() == false && Url.HasValue() == false)
            {
                view.SetImageBitmap(null);
                return true;
            }

            switch (propertyName)
            {
                case "Icon":
                    if (Icon.HasValue() == false)
                        return SetNativeProperty("Path");

                    using (var drawable = DroidImageLoader.GetIconImage(Icon, false, DroidUtils.ToColor(IconTint)))
                    {
                        view.SetImageDrawable(drawable);
                        // Size > 0 gives a square of Dps(Size). Otherwise the square comes from
                        // AppConfig.Styles.IconSize. For example, Size = 24 gives bounds of
                        // Dps(24) by Dps(24).
                        int iconSize = Size > 0 ? DroidUtils.Dps(Size) : DroidUtils.Dps(AppConfig.Styles.IconSize);
                        drawable.SetBounds(0, 0, iconSize, iconSize);
                    }
                    return true;

                case "Path":
                    // The icon outranks the path, so a path change is ignored while an icon is
                    // set.
                    if (Icon.HasValue())
                        return true;

                    if (Path.HasValue())
                    {
                        // An asset is found by its bare file name: "img/logo.png" looks up "logo"
                        // in ResourceDrawableIds. The dictionary indexer throws if that name is
                        // not a key.
                        if (Workers.FileLoader.IsAsset(Path))
                        {
                            var resourceName = System.IO.Path.GetFileNameWithoutExtension(Path);
                            view.SetImageResource(DroidUtils.ResourceDrawableIds[resourceName]);
                            return true;
                        }

                        // The bitmap is loaded no larger than the smaller screen side after Dps
                        // conversion. For a screen reported as 360 by 640, the limit is Dps(360).
                        int maxSize = Math.Min(DroidUtils.Dps(AppConfig.DeviceInfo.ScreenWidth), DroidUtils.Dps(AppConfig.DeviceInfo.ScreenHeight));
                        using (var bitmap = DroidUtils.LoadAndResizeBitmap(Path, maxSize, false, true, false))
                        {
                            // If loading fails and gives null, the image already shown is left in
                            // place.
                            if (bitmap != null)
                                view.SetImageBitmap(bitmap);
                        }
                    }
                    else
                        return SetNativeProperty("Url");
                    return true;

                case "Url":
                    // Url is used only when neither Icon nor Path has a value. This case returns
                    // true even when nothing is loaded.
                    if (Icon.HasValue() == false && Path.HasValue() == false && Url.HasValue())
                    {
                        using (var drawable = DroidImageLoader.RequestImage(Url))
                        {
                            view.SetImageDrawable(drawable);
                        }
                    }
                    return true;

                default:
                    return false;
            }
        }

        public VImage()
        {
            // FlexEngine calls SelfSizeImage during layout to learn this element's own size.
            SelfSize = new FlexEngine.SelfSizeDelegate(SelfSizeImage);
        }

        public VImage(string name) : this()
        {
            Name = name;
        }

        // size cache. for each resource size will not ever change during a run. android does have GetIntrinsicWidth/Height
        //though that is not clear if real size or max draw size. cahcing is probably safer.
        static Dictionary<string, int[]> _sizeCache = new Dictionary<string, int[]>();

        /// <summary>
        /// Gives the file's pixel size as a two-item array: width at [0] and height at [1], as
        /// SelfSizeImage reads it. Results go into _sizeCache, which is static and so shared by
        /// every VImage. Nothing in this class removes entries from it.
        /// </summary>
        int[] GetSizeNative(string filePath)
        {
            return DroidImageLoader.FastImageSize(filePath);
        }

        /// <summary>
        /// Nothing is computed when both dimensions are already fixed, either by Flex settings or
        /// by the incoming w and h.
        /// </summary>
        private void SelfSizeImage(ref float w, ref float h)
        {
            if ((FlexEngine.IsSet(Flex.Width) && FlexEngine.IsSet(Flex.Height)) || (FlexEngine.IsSet(w) && FlexEngine.IsSet(h)))
                return;

            if (Icon.HasValue())
            {
                // For an icon, a negative Size turns off self-sizing and 0 means
                // VirtualUI.S.IconSize. A Flex dimension that is already fixed is never
                // overwritten.
                if (Size < 0)
                    return;

                int size = Size == 0 ? VirtualUI.S.IconSize : Size;

                if (!FlexEngine.IsSet(Flex.Width))
                    w = size;

                if (!FlexEngine.IsSet(Flex.Height))
                    h = size;
            }
            else if (Path.HasValue() || Url.HasValue())
            {
                // viewmodels should know app paths. because file loader is using local support directories path cant be passed
                // as such.
                string filePath = Path;
                // With only a Url, the size is read from the file the loader keeps locally. The
                // "DOWNLOADING" and "FAILED" results leave w and h untouched, so the size is
                // measured on a later layout pass.
                if (Path.HasValue() == false)
                {
                    //if the image is downloading or failed, dont check the size.
                    filePath = Workers.FileLoader.RequestFilePath(Url, null);

                    if (filePath == "DOWNLOADING" || filePath == "FAILED")
                        return;
                }

                if (_sizeCache.TryGetValue(filePath, out int[] filesize) == false)
                {
                    filesize = GetSizeNative(filePath);
                    _sizeCache.Add(filePath, filesize);
                }

                // A size of 0 by 0 means it could not be read, so the layout values are left as
                // they are.
                if (filesize[0] == 0 && filesize[1] == 0)
                    return;

                //crop ratio if one dimension is passed.
                float ratio = w > 0 ? w / filesize[0] : h > 0 ? h / filesize[1] : 1;
                // Width is checked before height. For an 800x600 file with w = 200, the ratio is
                // 0.25, which gives 200x150. If only h = 300 is known, the ratio is 0.5, which
                // gives 400x300. If neither is positive, the ratio is 1 and the size stays at
                // 800x600.
                w = filesize[0] * ratio;
                h = filesize[1] * ratio;
            }
        }

        /// <summary>
        /// When PathFn is set, the stored _Path is ignored on read but can still be written. Every
        /// other property below follows the same pattern.
        /// </summary>
        public string Path
        {
            get
            {
                if (PathFn != null)
                    return PathFn(this);
                return this._Path;
            }

            set { this.AssignAndSet(ref this._Path, value); }
        }
        public Func<VImage, string> PathFn { get; set; }

        public bool IsReadOnly
        {
            get
            {
                if (IsReadOnlyFn != null)
                    return IsReadOnlyFn(this);
                return this._IsReadOnly;
            }
            set { this.AssignAndSet(ref this._IsReadOnly, value); }
        }
        public Func<VImage, bool> IsReadOnlyFn { get; set; }

        public bool AutoFitToScreen
        {
            get
            {
                if (AutoFitToScreenFn != null)
                    return AutoFitToScreenFn(this);
                return this._AutoFitToScreen;
            }
            set { this.AssignAndSet(ref this._AutoFitToScreen, value); }
        }
        public Func<VImage, bool> AutoFitToScreenFn { get; set; }

        public string Icon
        {
            get
            {
                if (IconFn != null)
                    return IconFn(this);
                return this._Icon;
            }
            set { this.AssignAndSet(ref this._Icon, value); }
        }
        public Func<VImage, string> IconFn { get; set; }

        public string IconTint
        {
            get
            {
                if (IconTintFn != null)
                    return IconTintFn(this);
                return this._IconTint;
            }
            set { this.AssignAndSet(ref this._IconTint, value); }
        }
        public Func<VImage, string> IconTintFn { get; set; }

        public string Url
        {
            get
            {
                if (UrlFn != null)
                    return UrlFn(this);
                return this._Url;
            }
            set { this.AssignAndSet(ref this._Url, value); }
        }
        public Func<VImage, string> UrlFn { get; set; }


        /// <summary>
        /// Size &gt; 0 is an explicit size in dp. 0 selects the default icon size. A negative value
        /// stops SelfSizeImage from sizing an icon.
        /// </summary>
        [IgnoreState]
        public int Size
        {
            get
            {
                if (SizeFn != null)
                    return SizeFn(this);
                return this._Size;
            }
            set { this.AssignAndSet(ref this._Size, value); }
        }
        public Func<VImage, int> SizeFn { get; set; }

        string _Path;
        bool _IsReadOnly;
        bool _AutoFitToScreen;
        string _Icon;
        string _IconTint;
        string _Url;
        int _Size;

        /// <summary>
        /// Icon, Size, IconTint, Path and Url fall back to their backing fields, not their getters.
        /// This keeps an Fn delegate's result from being copied into the field.
        /// </summary>
        public VImage Set( string icon = null, int? size = null,
                            string iconTint = null, string path = null,
                           Func<VImage, string> pathFn = null,
                            string url = null,
                            bool? excluded = null, Action tapped = null,
                        Func<VVisualElement, bool> visibleFn = null,
                        Func<VImage, bool> isReadOnlyFn = null, Func<VImage, string> iconFn = null,
                        int? tappedThrottleTimeoutMsOverride = null, bool? autoFitToScreen = null
                        )
        {
            this.Icon = icon ?? this._Icon;
            this.IconFn = iconFn ?? this.IconFn;
            this.Size = size ?? this._Size;
            this.IconTint = iconTint ?? this._IconTint;
            this.Path = path ?? this._Path;
            this.PathFn = pathFn ?? this.PathFn;
            this.Url = url ?? this._Url;
            this.Excluded = excluded ?? this.Excluded;
            this.Tapped = tapped ?? this.Tapped;
            this.VisibleFn = visibleFn ?? this.VisibleFn;
            this.TappedThrottleTimeoutMsOverride = tappedThrottleTimeoutMsOverride ?? this.TappedThrottleTimeoutMsOverride;
            this.IsReadOnlyFn = isReadOnlyFn ?? this.IsReadOnlyFn;
            this.AutoFitToScreen = autoFitToScreen ?? this.AutoFitToScreen;
            this.IconFn = iconFn ?? this.IconFn;
            return this;
        }

        /// <summary>
        /// These four properties change the size that SelfSizeImage reports, so changing any of
        /// them requests a new layout.
        /// </summary>
        protected override bool PropertyNeedsLayout(string propName)
        {
            return base.PropertyNeedsLayout(propName) || propName.In("Path", "Url", "Size", "Icon");
        }
    }
}

/*
 * Turns icon names and remote image URLs into BitmapDrawables. Icons come from a custom icon file
 * when FileLoader reports one, otherwise from the app's drawable resources. Decoded icon bitmaps
 * are kept in one static LRU cache keyed by icon name, and both the read and the write are done
 * under a lock on that cache. Remote images go through FileLoader, whose "FAILED" and
 * "DOWNLOADING" results are shown as the NotFound and Loading icons. Icons may then be tinted with
 * a colour filter, either an override colour or the configured icon colour.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.Workers;
using AndroidX.AppCompat.Content.Res;
using AndroidX.Core.Graphics.Drawable;
using Environment = Android.OS.Environment;
using File = Java.IO.File;


namespace Synotec.Droid.Utils
{
    public static class DroidImageLoader
    {
        /// <summary>
        /// Byte budget for the icon cache, 2 * 1024 * 1024 bytes, measured with Sizer.
        /// </summary>
        private const int MAXCACHEBYTES = 2097152; //2M

        /// <summary>
        /// Built with a limit of 100, the byte budget and Sizer as its size function, and shared by
        /// every caller of this static class.
        /// </summary>
        static LRUCache<string, Bitmap> iconCache = new LRUCache<string, Bitmap>(100, DroidImageLoader.MAXCACHEBYTES, DroidImageLoader.Sizer);

        /// <summary>
        /// Estimates 3 bytes per pixel, so a 48x48 icon counts as 6912 bytes. A disposed bitmap
        /// counts as 0 instead of throwing.
        /// </summary>
        private static int Sizer(Bitmap img)
        {
            try
            {
                return img.Height * img.Width * 3; //3 bytes per Color
            } catch (ObjectDisposedException)
            {
                //Ignore this error - thrown when trying to access a closed bitmap
            }
            return 0;
        }

        /// <summary>
        /// With InJustDecodeBounds set, Android reads only the image header and allocates no
        /// pixels, so the result is a cheap [width, height]. If the image cannot be decoded,
        /// Android leaves the out fields at -1.
        /// </summary>
        public static int[] FastImageSize(string filePath)
        {
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };
            if (FileLoader.IsAsset(filePath))
            {
                // Asset paths resolve to a drawable resource by file name without its extension,
                // so "icons/logo.png" looks up "logo".
                var assbName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                BitmapFactory.DecodeResource(DroidUtils.CurrentActivity.Resources, DroidUtils.ResourceDrawableIds[assbName], options);
            }
            else
            {
                BitmapFactory.DecodeFile(filePath, options);
            }
            return new[] { options.OutWidth, options.OutHeight };
        }

        public static void RemoveFromIconCache(string iconName)
        {
            if (iconCache == null)
                return;
            iconCache.Remove(iconName);
        }

        public static void Purge()
        {
            lock (iconCache)
            {
                iconCache.Purge();
            }
        }

        /// <summary>
        /// Returns null for an empty URL or an empty path. The FileLoader sentinels become
        /// placeholder icons, and a real path is loaded and resized against the screen width
        /// converted with Dps.
        /// </summary>
        public static BitmapDrawable RequestImage(string url)
        {
            if (!url.HasValue())
                return null;

            var path = FileLoader.RequestFilePath(url, null, false, false);
            if (path == "FAILED")
                return GetIconImage(SystemIcon.NotFound);

            if (path == "DOWNLOADING")
                return GetIconImage(SystemIcon.Loading);

            if (string.IsNullOrEmpty(path))
                return null;

            var bitmap = DroidUtils.LoadAndResizeBitmap(path, DroidUtils.Dps(AppConfig.DeviceInfo.ScreenWidth), false, true, false);
            return new BitmapDrawable(bitmap);
        }

        public static BitmapDrawable GetIconImage(SystemIcon icon, bool noCache = false, Color? overrideColor = null)
        {
            return GetIconImage(icon.ToString(), noCache, overrideColor);
        }

        /// <summary>
        /// Lookup order is cache, then custom icon file, then drawable resource. With noCache the
        /// cache is neither read nor written.
        /// </summary>
        public static BitmapDrawable GetIconImage(string iconName, bool noCache= false, Color? overrideColor = null)
        {
            // A null or empty name is drawn as the Form icon.
            if (string.IsNullOrEmpty(iconName))
                iconName = SystemIcon.Form.ToString();
            Bitmap bitmap = null;
            if (!noCache)
                lock (iconCache)
                {
                    bitmap = iconCache[iconName];
                }
            if (bitmap == null)
            {
                var iconFile = FileLoader.GetCustomIconPathIfExists(iconName);
                if (iconFile != null)
                    bitmap = BitmapFactory.DecodeFile(iconFile);
                else
                {
                    if (!DroidUtils.ResourceDrawableIds.ContainsKey(iconName))
                    {
                        // An unknown name falls back to the Form icon. This call always uses the
                        // cache, and it drops overrideColor.
                        return GetIconImage(SystemIcon.Form, false);
                    }
                    int resId = DroidUtils.ResourceDrawableIds[iconName];
                    bitmap = BitmapFactory.DecodeResource(DroidUtils.ApplicationContext.Resources, resId);
                }
                // A failed decode returns null and caches nothing.
                if (bitmap == null)
                {
                    return null;
                }
                if (!noCache)
                    lock (iconCache)
                    {
                        iconCache[iconName] = bitmap;
                    }
            }
            // Each call gets a new drawable around the bitmap, so a colour filter set here stays
            // on this drawable and does not touch the cached bitmap object.
            var drawable = new BitmapDrawable(bitmap);
            if (AppUtils.CanColorIcon(iconName, overrideColor.HasValue))
            {
                ApplyIconColor(drawable, overrideColor);
            }
            return drawable;
        }

        /// <summary>
        /// The override colour wins over AppConfig.CurrentIconColor. Nothing happens when neither
        /// is set or when the chosen colour is transparent. SrcAtop paints the colour only where
        /// the icon has pixels, so its alpha shape is kept.
        /// </summary>
        public static void ApplyIconColor(this Drawable drawable, Color? overrideColor = null)
        {
            if (drawable == null)
                return;
            if (string.IsNullOrEmpty(AppConfig.CurrentIconColor) && overrideColor == null)
                return;

            var iconColor = overrideColor ?? AppConfig.CurrentIconColor.ToColor();
            if (iconColor == Color.Transparent)
                return;

            drawable.SetColorFilter(iconColor, PorterDuff.Mode.SrcAtop);
        }
    }
}

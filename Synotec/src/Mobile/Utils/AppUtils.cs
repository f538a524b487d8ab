/*
 * Helpers for the mobile UI: a shared random generator, a null-tolerant dispose, drag direction
 * classification, and decisions on provider icons, icon tinting and text contrast, based on the
 * arguments and AppConfig settings.
 */
using Synotec.Common.Utils;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Synotec.Mobile.UI;
using Android.Views;
using Synotec.Common.Utils.Http;
using Android.Views.InputMethods;
using Android.Content;
using Android.App;
using Synotec.Common.Utils.Security;
using Android.Widget;
using Synotec.Mobile.Models.Interfaces.Provider;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common;
using Synotec.Mobile.Models;

namespace Synotec.Mobile.Utils
{
    public static class AppUtils
    {
        /// <summary>
        /// Seeded from the hash of a new GUID rather than a fixed value, so each process start gets
        /// a different sequence.
        /// </summary>
        public static Random Random = new Random(Guid.NewGuid().GetHashCode());

        public static void DisposeIfNotNull(this IDisposable disposable)
        {
            if (disposable == null)
                return;

            disposable.Dispose();
        }

        /// <summary>
        /// Compares horizontal to vertical travel. dx 30 and dy 10 give a ratio of 3, which is
        /// Horizontal; dx 4 and dy 10 give 0.4, which is Vertical. A zero dy makes the ratio
        /// infinite, so it is Horizontal. No movement at all gives NaN, which fails both tests and
        /// yields Diagonal.
        /// </summary>
        public static StretchTransform GetStretchTransform(double x1, double x2, double y1, double y2)
        {
            var triggerDistanceX = Math.Abs(x1 - x2);
            var triggerDistanceY = Math.Abs(y1 - y2);
            var triggerRatio = triggerDistanceX / triggerDistanceY;

            if (triggerRatio > 1.5)
                return StretchTransform.Horizontal;
            else if (triggerRatio < 0.5)
                return StretchTransform.Vertical;
            else
                return StretchTransform.Diagonal;
        }

        public static bool IsCustomProviderIcon(Provider provider, string iconName)
        {
            // Needs both a provider and an icon name. A custom icon matches when its name equals
            // iconName and its path contains this provider's Id folder. A missing config or icon
            // list gives false.
            return provider != null && iconName.HasValue() ? provider?.Config?.CustomIcons?.Any(i => i.Name.FastEqualsIgnoreCase(iconName) && i.Path.Contains($"Provider/{provider.Id}")) ?? false : false;
        }

        public static bool CanColorIcon(string iconName, bool isOverrideColour)
        {
            // There are two routes. With an override colour, any Anno-prefixed icon except
            // Announce can be coloured. With a solid icon set, any icon can be coloured except
            // those with the Checkbox, Loading, NotFound or Anno prefixes, though Announce itself
            // is allowed.
            return (isOverrideColour && iconName.StartsWith("Anno") && iconName != "Announce") || (AppConfig.CurrentIconSetIsSolid && iconName != null && !iconName.StartsWith("Checkbox") && !iconName.StartsWith("Loading") && !iconName.StartsWith("NotFound") && (!iconName.StartsWith("Anno") || iconName == "Announce"));
        }

        public static string TextColorForBackground(string rgbHex)
        {
            return rgbHex.IsLightColor() ? AppConfig.Styles.Color_TextDark : "#FFFFFF";
        }
    }
}

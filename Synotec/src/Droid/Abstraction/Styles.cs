/*
 * Supplies Android-specific style values: five font sizes that are each one larger on tablets than
 * on phones, and a fixed background color string for question text.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Synotec.Common;
using Synotec.Droid.Activities;
using Synotec.Droid.Controls;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;

namespace Synotec.Droid.Abstraction
{
    public class Styles : StylesBase
    {
        /// <summary>
        /// The sizes step by one from S to L, 14 to 18 on phones and 15 to 19 on tablets, so a
        /// tablet's S equals a phone's SM.
        /// </summary>
        public override int FontSize_S
        {
            get
            {
                return AppConfig.DeviceInfo.IsTablet ? 15 : 14;
            }
        }

        public override int FontSize_SM
        {
            get
            {
                return AppConfig.DeviceInfo.IsTablet ? 16 : 15;
            }
        }

        public override int FontSize_M
        {
            get
            {
                return AppConfig.DeviceInfo.IsTablet ? 17 : 16;
            }
        }

        public override int FontSize_ML
        {
            get
            {
                return AppConfig.DeviceInfo.IsTablet ? 18 : 17;
            }
        }

        public override int FontSize_L
        {
            get
            {
                return AppConfig.DeviceInfo.IsTablet ? 19 : 18;
            }
        }

        /// <summary>
        /// Returned as a hex color string rather than a platform color value, so the caller has to
        /// parse it.
        /// </summary>
        public override string Color_QuestionTextBg
        {
            get
            {
                return "#f5f5f5";
            }
        }
    }
}

/*
 * Defines the base style set for the mobile UI: hex colour strings, the theme, corner radii,
 * screen margins, and icon and thumbnail sizes. Most are virtual properties that a concrete style
 * overrides, and the font sizes are abstract, so each subclass must supply them. Several values
 * are derived from others, so overriding the theme or the small and large sizes also changes the
 * derived values.
 */
using Synotec.Common;
using Synotec.Mobile.Utils;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Abstraction
{
    public abstract class StylesBase
    {
        //
        // General
        //

        public virtual string Color_TextDark => "#3F3F3F";
        public virtual string Color_TextMediumDark => "#7b7b7b";
        public virtual string Color_TextLight => "#aaaaaa";
        public virtual string Color_TextValidation => "#CC0000";
        public virtual string Color_ListBackground_1 => "#FFF2CC";
        public virtual string Color_ListBackground_2 => "#FFE699";
        public virtual string Color_QuestionTextBg => "#eeeeee";
        public virtual string Color_ValidationBg => "#f39797";
        public virtual string Color_Hyperlink => "#1874CD";
        
        public virtual string Color_DefaultBg1 => "#FFFFFF";
        public virtual string Color_DefaultBg2 => "#FFFFFF";
        public virtual string Color_DefaultBg3 => "#FFFFFF";

        public virtual string Color_DefaultTitleTextColor => "#3F3F3F";
        public virtual string Color_DefaultBtnBg => "#8FC320"; 

        public virtual string Color_ForgotLink => "#3F3F3F";
        
        public virtual string Color_RedBtnBg => "#e40001";
        public virtual string Color_GreenBtnBg => "#00b300";
        public virtual string Color_SignInBtnBg => "#8FC320"; 
        public virtual string Color_NewUserBtnBg => "#016934"; 
        public virtual string Color_LogOutBtnBg => "#E40001";
        public virtual string Color_UnSelectedBg => "#CCCCCC";
        public virtual string Color_Overdue => "#f24444";

        public virtual AppTheme UI_Theme => AppTheme.Flat;

        /// <summary>
        /// Not virtual, so it always follows UI_Theme: 6 for Flat and 8 for any other theme. All
        /// three CornerRadius properties below are built from it.
        /// </summary>
        public int UI_Layout_Corners => UI_Theme == AppTheme.Flat ? 6 : 8;

        public CornerRadius CornersAll => CornerRadius.All(UI_Layout_Corners);

        public CornerRadius CornersTop => CornerRadius.Top(UI_Layout_Corners);
        public CornerRadius CornersBottom => CornerRadius.Bottom(UI_Layout_Corners);

        public virtual bool HasCustomIcons => false;

        public virtual bool HasImageBackground => false;

        /// <summary>
        /// Tablets get a margin of 40 horizontally and 20 vertically, and other devices get 10 and
        /// 10; ScreenMargin combines the pair.
        /// </summary>
        public virtual int ScreenXMargin => AppConfig.DeviceInfo.IsTablet ? 40 : 10;
        public virtual int ScreenYMargin => AppConfig.DeviceInfo.IsTablet ? 20 : 10;
        public virtual FlexSpacing ScreenMargin => new FlexSpacing(ScreenXMargin, ScreenYMargin);
        /// <summary>
        /// Picks the small or large variant by device type, so a subclass that overrides IconLarge
        /// changes IconSize on tablets only; ThumbSize works the same way.
        /// </summary>
        public virtual int IconSize => AppConfig.DeviceInfo.IsTablet ? IconLarge : IconSmall;
        public virtual int ThumbSize => AppConfig.DeviceInfo.IsTablet ? ThumbLarge : ThumbSmall;

        public virtual int IconSmall => 32;
        public virtual int IconLarge => 64;
        public virtual int ThumbSmall => 48;
        public virtual int ThumbLarge => 96;

        /// <summary>
        /// A readonly field rather than a virtual property, so subclasses cannot replace it.
        /// </summary>
        public readonly string DefaultDateTimeDisplayFormat = "dd-MMM-yyyy HH:mm";
        public virtual bool DemoAllowed => true;

        /// <summary>
        /// The font size scale has no default here and is left to each subclass.
        /// </summary>
        public abstract int FontSize_S { get; }

        public abstract int FontSize_SM { get; }

        public abstract int FontSize_M { get; }

        public abstract int FontSize_ML { get; }

        public abstract int FontSize_L { get; }
    }
}

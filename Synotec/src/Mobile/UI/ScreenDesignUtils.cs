/*
 * Converts screen-design settings into view-model values: size enums and font styles become
 * AppConfig font sizes and FontStyle values, and design buttons and geo positions fill VButton and
 * VMapAnnotation. ToTextSize holds the sizing rule that ApplyDesign and ApplyDesignStyle both use.
 * OpensScreenWithFormulaParameter looks up the target screen of an interaction.
 */
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile;
using Synotec.Mobile.Models;
using FontStyle = Synotec.Mobile.UI.FontStyle;

namespace Synotec.Mobile.UI
{
    public static class ScreenDesignUtils
    {
        /// <summary>
        /// Small and NavBar share the small configured size, Large gets the large one, and every
        /// other value falls back to the medium size.
        /// </summary>
        public static int ToFontSize (this Size size )
        {
            switch(size)
            {
                case Size.Small:
                case Size.NavBar:
                    return AppConfig.Styles.FontSize_S;
                case Size.Large:
                    return AppConfig.Styles.FontSize_L;
                default:
                    return AppConfig.Styles.FontSize_M;
            }
        }

        /// <summary>
        /// True only for an OpenScreen interaction whose screen, as returned by Screen.GetLatest
        /// for the interaction's open key, exists and has a formula parameter.
        /// </summary>
        public static bool OpensScreenWithFormulaParameter(ScreenDesignInteraction interaction)
        {
            if (interaction == null)
                return false;

            if (interaction.InteractionType == InteractionType.OpenScreen)
            {
                var action = interaction.GetOpenKey();
                var screen = Mobile.Models.Screen.GetLatest<Mobile.Models.Screen>(action);
                return screen != null && screen.HasFormulaParameter;
            }

            return false;
        }


        /// <summary>
        /// A null vbtn is ignored, but sbtn is read without a check, so it must be set. Without a
        /// style the text is white at size 14, and the icon becomes an empty string when absent.
        /// </summary>
        public static void ApplyDesign(this VButton vbtn, ScreenDesignButton sbtn, Size size, int index = 0)
        {
            if (vbtn == null)
                return;

            vbtn.Set(
                sbtn.Title?.GetDefaultText(),
                sbtn.Style != null ? sbtn.Style.Color : "#FFFFFF",
                null,
                sbtn.Style != null ? sbtn.Style.ToTextSize() : 14,
                size,
                sbtn.BgColor,
                null,
                null,
                null,
                null,
                index,
                null,
                null,
                sbtn.Icon ?? string.Empty,
                null);
        }

        public static FontStyle ToVTextStyle(this ScreenDesignFontStyle style)
        {
            if (style == null)
                return FontStyle.Normal;

            switch (style.Decor)
            {
                case ScreenDesignFontDecor.Bold:
                    return FontStyle.Bold;
                case ScreenDesignFontDecor.Italic:
                    return FontStyle.Italic;
                default:
                    return FontStyle.Normal;
            }
        }

        /// <summary>
        /// With mediumSize above zero the result is relative: for mediumSize 16 and offset 2, Large
        /// gives 18, Small gives 14 and anything else gives 16. Otherwise the configured L, S or M
        /// size is used and offset is ignored; a null style counts as medium.
        /// </summary>
        public static int ToTextSize(this ScreenDesignFontStyle style, int mediumSize = 0, int offset = 0)
        {
            if (style != null)
            {
                switch (style.Size)
                {
                    case ScreenDesignFontSize.Large:
                        if (mediumSize > 0)
                            return mediumSize + offset;
                        return AppConfig.Styles.FontSize_L;
                    case ScreenDesignFontSize.Small:
                        if (mediumSize > 0)
                            return mediumSize - offset;
                        return AppConfig.Styles.FontSize_S;
                }
            }
            return mediumSize > 0 ? mediumSize : AppConfig.Styles.FontSize_M; 
        }

        public static void ApplyDesignStyle(this VLabel label, 
            ScreenDesignFontStyle style, 
            int mediumSize = 0, int offset = 0)
        {
            if (style == null)
            {
                // With no style only the size changes, and it is set to mediumSize, or to the
                // configured medium size when that is zero.
                label.FontSize = style.ToTextSize(mediumSize, offset);
                return;
            }

            label.FontColor = style.Color;
            label.FontSize = style.ToTextSize(mediumSize, offset);
            label.FontStyle = style.ToVTextStyle();
         }

        /// <summary>
        /// The nested initializers set Text on the Title and Subtitle labels that the
        /// VMapAnnotation constructor creates, so those labels keep their font settings; gp must
        /// not be null.
        /// </summary>
        public static VMapAnnotation ToVMapAnnotation(this Common.GeoPosition gp)
        {
            VMapAnnotation result = new VMapAnnotation()
            {
                Latitude = gp.Latitude,
                Longitude = gp.Longitude,
                BgColor = "#FF0000",
                Title = { Text = gp.Title },
                Subtitle = { Text = gp.Subtitle },
            };

            return result;
        }

    }
}

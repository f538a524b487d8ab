/*
 * Gathers the data-source column indexes that a screen button's title, visibility and interaction
 * formulas refer to. The button overload merges the translation-text and interaction overloads
 * with FormulaUtils' own lookup, so each part goes through the same formula scan.
 */
using System.Collections.Generic;
using System.Linq;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;

namespace Synotec.Mobile.Utils
{
    /// <summary>
    /// The data-source columns that the formulas of a screen design object refer to.
    /// </summary>
    public static class ScreenUtils
    {
        /// <summary>
        /// A null button gives an empty list; the three parts are merged in order through the
        /// IfNotExists helpers.
        /// </summary>
        public static List<int> GetColumnBinds(ScreenDesignButton button, FormulaPlaceholderType forType, List<HeaderConfig> headers)
        {
            var result = new List<int>();
            if (button == null)
                return result;
            result.AddRangeIfNotExists(GetColumnBinds(button.Title, forType, headers));
            result.AddRangeIfNotExists(FormulaUtils.GetColumnBinds(button.Visibility, forType, headers));
            result.AddRangeIfNotExists(GetColumnBinds(button.Interaction, forType, headers));
            return result;
        }

        public static List<int> GetColumnBinds(ScreenDesignTranslationText text, FormulaPlaceholderType forType, List<HeaderConfig> headers)
        {
            var result = new List<int>();
            // A null text is read as no values, so the result is then empty.
            foreach (var value in text?.Values ?? Enumerable.Empty<string>())
                result.AddRangeIfNotExists(FormulaUtils.GetColumnBinds(value, forType, headers));
            return result;
        }

        /// <summary>
        /// The interaction value's formula columns and its bound column.
        /// </summary>
        public static List<int> GetColumnBinds(ScreenDesignInteraction interaction, FormulaPlaceholderType forType, List<HeaderConfig> headers)
        {
            var result = new List<int>();
            if (interaction == null)
                return result;
            result.AddRangeIfNotExists(FormulaUtils.GetColumnBinds(interaction.InteractValue, forType, headers));
            // InteractValueBind is nullable: null compares as false here, so only a bound index of
            // 0 or more is added.
            if (interaction.InteractValueBind >= 0)
                result.AddIfNotExists(interaction.InteractValueBind.Value);
            return result;
        }

        public static bool IsEmptyIcon(string icon) => string.IsNullOrWhiteSpace(icon);
    }
}

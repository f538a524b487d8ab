/*
 * Holds the shared building blocks of screen designs: a base class with a title and title-bar
 * button slots, multi-language text, interactions, font styles, buttons, REST request settings and
 * an icon-set check. Classes marked DataContract serialize only the members that carry DataMember,
 * each under its given Name, so unmarked state such as the button's cached flag stays out of the
 * serialized form. Translations pack into one pipe-separated string and back, and font styles do
 * the same as "color|size|decor". Buttons draw on both types to render their titles, and the
 * static factories return fresh default instances for callers to adjust.
 */
using Synotec.Common.Utils;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Synotec.Common.ServiceModel.Screens
{
    /// <summary>
    /// Base for design controls; its four title-bar slots are left 0, left 1, right 0 and right 1,
    /// which is the order DetailDesign.GetDefaultTitleBar fills them in.
    /// </summary>
    [DataContract]
    public abstract class ScreenDesignControlBase
    {
        [DataMember(Name = "title")]
        public ScreenDesignTranslationText Title { get; set; }

        /// <summary>
        /// Icon boards only: also show an icon for every screen not designed on the board.
        /// </summary>
        [DataMember(Name = "autoIcons")]
        public bool AutoIcons { get; set; }

        [DataMember(Name = "titleLeftBtn0")]
        public ScreenDesignButton TitleLeftBtn0 { get; set; }

        [DataMember(Name = "titleLeftBtn1")]
        public ScreenDesignButton TitleLeftBtn1 { get; set; }

        [DataMember(Name = "titleRightBtn0")]
        public ScreenDesignButton TitleRightBtn0 { get; set; }

        [DataMember(Name = "titleRightBtn1")]
        public ScreenDesignButton TitleRightBtn1 { get; set; }

        [DataMember(Name = "showLogo")]
        public bool ShowLogo { get; set; }



        //Deprecated
        [DataMember(Name = "titleBtnText0")]
        public ScreenDesignTranslationText DeprecatedTitleBtnText0 { get; set; }

        [DataMember(Name = "titleBtnStyle0")]
        public ScreenDesignFontStyle DeprecatedTitleBtnStyle0 { get; set; }

        [DataMember(Name = "titleBtnColor0")]
        public string DeprecatedTitleBtnColor0 { get; set; }


        [DataMember(Name = "titleInteraction0")]
        public ScreenDesignInteraction DeprecatedTitleInteraction0 { get; set; }

        [DataMember(Name = "titleBtnText1")]
        public ScreenDesignTranslationText DeprecatedTitleBtnText1 { get; set; }

        [DataMember(Name = "titleBtnStyle1")]
        public ScreenDesignFontStyle DeprecatedTitleBtnStyle1 { get; set; }

        [DataMember(Name = "titleBtnColor1")]
        public string DeprecatedTitleBtnColor1 { get; set; }

        [DataMember(Name = "titleInteraction1")]
        public ScreenDesignInteraction DeprecatedTitleInteraction1 { get; set; }
    }

    /// <summary>
    /// Maps lower-case language codes to text, and keeps "eng" (DEFAULTLANG) as the fallback entry.
    /// </summary>
    public class ScreenDesignTranslationText : Dictionary<string, string>
    {
        public const string DEFAULTLANG = "eng";

        public ScreenDesignTranslationText() { }

        /// <summary>
        /// Parses "default|code:text|...": segment 0 becomes eng, and each later segment is split
        /// on its first colon; e.g. "Hello|DEU:Hallo|fra:Bon:jour|xx" gives eng "Hello", deu
        /// "Hallo" and fra "Bon:jour", and drops "xx" because it has no colon.
        /// </summary>
        public ScreenDesignTranslationText(string defaultText, bool shouldSplit = true)
        {
            // When splitting is off or the text has no pipe, the whole text becomes the eng entry,
            // and null is stored as an empty string.
            if (shouldSplit && defaultText.HasValue() && defaultText.Contains('|'))
            {
                var translations = defaultText.Split('|');
                for (var i = 0; i < translations.Count(); i++)
                {
                    if (i == 0)
                    {
                        // Dictionary.Add throws ArgumentException on a repeated key, so input that
                        // names the same code twice, or that has an "eng:" segment after the first
                        // segment, fails here or below.
                        Add(DEFAULTLANG, translations[i]);
                    }
                    else
                    {
                        var translation = translations[i].SplitOnFirst(':');
                        if (translation.Length > 1)
                        {
                            // Codes are lower-cased before storing, and a value that fails
                            // HasValue is stored as an empty string, so the entry is kept even
                            // when its text is blank.
                            Add(translation[0].ToLower(), translation[1].HasValue() ? translation[1] : string.Empty);
                        }
                    }
                }
            }
            else
            {
                Add(DEFAULTLANG, defaultText ?? string.Empty);
            }
        }

        /// <summary>
        /// Returns the eng text, or an empty string when eng is missing or null, so callers such as
        /// IsDisplayable and GetTitleText need no null check.
        /// </summary>
        public string GetDefaultText()
        {
            if (ContainsKey(DEFAULTLANG) && this[DEFAULTLANG] != null)
            {
                return this[DEFAULTLANG];
            }

            return string.Empty;
        }

        /// <summary>
        /// Inserts or overwrites the eng entry; null is stored as given.
        /// </summary>
        public void SetDefaultText(string text)
        {
            if (ContainsKey(DEFAULTLANG))
            {
                this[DEFAULTLANG] = text;
            }
            else
            {
                Add(DEFAULTLANG, text);
            }
        }

        /// <summary>
        /// Falls back to eng for an unknown code; the indexer throws KeyNotFoundException if eng is
        /// also absent, and a null language throws in ContainsKey.
        /// </summary>
        public string GetTranslationText(string language)
        {
            if (ContainsKey(language))
            {
                return this[language];
            }

            return this[DEFAULTLANG];
        }

        /// <summary>
        /// Rebuilds the pipe string that the constructor parses: the eng text goes in bare, other
        /// codes as "code:text", blank translations are skipped, and the parts are joined in
        /// enumeration order; e.g. eng "Hello", deu "Hallo" and fra "" give "Hello|deu:Hallo".
        /// </summary>
        public string GetAllTranslations()
        {
            if (this.Count() == 0)
            {
                return string.Empty;
            }
            // A single entry is read through GetDefaultText, so a lone non-eng entry yields an
            // empty string.
            if (this.Count() == 1)
            {
                return GetDefaultText();
            }

            List<string> translations = new List<string>();
            foreach (var trans in this)
            {
                if (trans.Key == DEFAULTLANG)
                {
                    translations.Add(trans.Value);
                }
                else
                {
                    if (trans.Value.HasValue())
                    {
                        translations.Add(string.Concat(trans.Key, ":", trans.Value));
                    }
                }
            }
            return string.Join("|", translations);
        }
    }

    /// <summary>
    /// Serialized interaction settings: the interaction kind plus the target screen and value
    /// fields that GetOpenKey reads.
    /// </summary>
    [DataContract]
    public class ScreenDesignInteraction
    {
        [DataMember(Name = "interactionType")]
        public InteractionType InteractionType { get; set; }

        [DataMember(Name = "interactionScreen")]
        public string InteractScreen { get; set; }

        [DataMember(Name = "interactValue")]
        public string InteractValue { get; set; }

        [DataMember(Name = "interactValueBind")]
        public int? InteractValueBind { get; set; }

        [DataMember(Name = "reloadDatanames")]
        public string ReloadDatanames { get; set; }

        /// <summary>
        /// Resolves a GUID key: a non-empty InteractScreen takes precedence and must be a valid
        /// GUID, or Guid.Parse throws FormatException. Otherwise an OpenDoc interaction's
        /// InteractValue is parsed with TryParse, and every other case yields Guid.Empty.
        /// </summary>
        public Guid GetOpenKey()
        {
            if (string.IsNullOrEmpty(this.InteractScreen))
            {
                if (InteractionType == InteractionType.OpenDoc && !string.IsNullOrEmpty(InteractValue))
                {
                    if (Guid.TryParse(InteractValue, out var guidKey))
                    {
                        return guidKey;
                    }

                    return Guid.Empty;
                }
                return Guid.Empty;
            }

            return Guid.Parse(InteractScreen);
        }
    }

    /// <summary>
    /// Text colour, size and decoration; the parameterless constructor sets #3F3F3F, Medium and
    /// Normal, and the static factories then override these through object initializers.
    /// </summary>
    [DataContract]
    public class ScreenDesignFontStyle
    {
        public const string DefaultColor = "#3F3F3F";
        public const ScreenDesignFontSize DefaultSize = ScreenDesignFontSize.Medium;
        public const ScreenDesignFontDecor DefaultDecor = ScreenDesignFontDecor.Normal;

        public ScreenDesignFontStyle()
        {
            this.Color = DefaultColor;
            this.Size = DefaultSize;
            this.Decor = DefaultDecor;
        }
        /// <summary>
        /// Copies all three fields; a null source returns early, leaving Color null and Size and
        /// Decor at their enum defaults rather than at the style defaults.
        /// </summary>
        public ScreenDesignFontStyle(ScreenDesignFontStyle copyFrom)
        {
            if (copyFrom == null)
            {
                return;
            }

            this.Size = copyFrom.Size;
            this.Decor = copyFrom.Decor;
            this.Color = copyFrom.Color;
        }

        [DataMember(Name = "color")]
        public string Color
        {
            get; set;
        }

        [DataMember(Name = "decor")]
        public ScreenDesignFontDecor Decor
        {
            get; set;
        }

        [DataMember(Name = "size")]
        public ScreenDesignFontSize Size
        {
            get; set;
        }

        //Standard color: #3F3F3F, Normal, Medium
        public bool IsDefault(string color = null, ScreenDesignFontSize? size = null, ScreenDesignFontDecor? decor = null)
        {
            // A missing colour counts as default whatever the size and decor are.
            if (!this.Color.HasValue())
            {
                return true;
            }

            // Otherwise all three fields must match the given values or the class defaults, and
            // colours are compared after ToLowerSafe; e.g. "#3f3f3f" with Medium and Normal
            // matches when no arguments are given, while the same colour with Bold does not.
            if ((this.Color.ToLowerSafe() == (color ?? DefaultColor).ToLowerSafe()) && this.Size == (size ?? DefaultSize) && this.Decor == (decor ?? DefaultDecor))
            {
                return true;
            }

            return false;
        }

        public static ScreenDesignFontStyle DefaultLabelStyle()
        {
            return new ScreenDesignFontStyle();
        }

        public static ScreenDesignFontStyle DefaultHintStyle()
        {
            return new ScreenDesignFontStyle
            {
                Size = ScreenDesignFontSize.Small,
                Decor = ScreenDesignFontDecor.Italic,
                Color = "#7b7b7b"
            };
        }

        public static ScreenDesignFontStyle DefaultButtonStyle()
        {
            return new ScreenDesignFontStyle
            {
                Size = ScreenDesignFontSize.Large,
                Decor = ScreenDesignFontDecor.Bold,
                Color = "#FFFFFF"
            };
        }

        public static ScreenDesignFontStyle DefaultTitleBarButtonStyle()
        {
            return new ScreenDesignFontStyle
            {
                Size = ScreenDesignFontSize.Medium,
                Decor = ScreenDesignFontDecor.Bold,
                Color = "#FFFFFF"
            };
        }

        /// <summary>
        /// Parses "color|size|decor": e.g. "#ff0000|large|bold" gives Color "#FF0000", Size Large
        /// and Decor Bold. Size and decor parse case-insensitively, and missing or unparseable
        /// parts keep the constructor defaults; empty input returns null rather than a default
        /// style.
        /// </summary>
        public static ScreenDesignFontStyle FromString(string styleString, char separator = '|')
        {
            if (!styleString.HasValue())
            {
                return null;
            }

            var style = new ScreenDesignFontStyle();
            var split = styleString.Split(separator);
            style.Color = split[0].ToUpperSafe();
            if (split.Length > 1 && Enum.TryParse(split[1], true, out ScreenDesignFontSize size))
            {
                style.Size = size;
            }

            if (split.Length > 2 && Enum.TryParse(split[2], true, out ScreenDesignFontDecor decor))
            {
                style.Decor = decor;
            }

            return style;
        }

        /// <summary>
        /// Writes the same three-part layout that FromString reads, with the enum names as text and
        /// the colour exactly as stored.
        /// </summary>
        public string ToString(char separator = '|')
        {
            return this.Color + separator + this.Size.ToString() + separator + this.Decor.ToString();
        }
    }

    public class ScreenDesignDisplayRule
    {
        public string Condition { get; set; }
        public ScreenDesignFontStyle Style { get; set; }
    }

    [DataContract]
    public class ScreenDesignButton
    {
        /// <summary>
        /// Set on the first GetTitleText call and never reset; it has no DataMember, so it is not
        /// serialized.
        /// </summary>
        private bool? _hasTitleEvals = default;

        [DataMember(Name = "title")]
        public ScreenDesignTranslationText Title { get; set; }

        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        [DataMember(Name = "bgColor")]
        public string BgColor { get; set; }

        [DataMember(Name = "style")]
        public ScreenDesignFontStyle Style { get; set; }


        [DataMember(Name = "interaction")]
        public ScreenDesignInteraction Interaction { get; set; }

        [DataMember(Name = "visibility")]
        public string Visibility { get; set; }

        /// <summary>
        /// A button counts as displayable when it has an icon or a non-empty eng title; buttons
        /// from DefaultTitleBarButton fail both tests.
        /// </summary>
        public bool IsDisplayable()
        {
            return !string.IsNullOrEmpty(this.Icon) || (this.Title != null && !string.IsNullOrEmpty(this.Title.GetDefaultText()));
        }

        /// <summary>
        /// Uses only the eng text: row values are substituted when both dsItem and headers are
        /// given, and evals are then replaced through FormulaUtils using ec, but only if
        /// placeholders were found.
        /// </summary>
        public string GetTitleText(NRosa.Core.Model.Condition.EvaluationContext ec, RowData dsItem = null, List<HeaderConfig> headers = null)
        {
            if (this.Title == null)
            {
                return string.Empty;
            }

            string text = this.Title.GetDefaultText();
            if (dsItem != null && headers != null)
            {
                text = FormulaUtils.ReplaceWithRowValues(text, dsItem, headers);
            }

            // The flag comes from the text of the first call, after any row substitution, so later
            // calls with other rows or a changed Title reuse that answer.
            if (_hasTitleEvals == null)
            {
                //If we have no columns to substitute, we are assuming (for now) that no evals or [] were used.
                _hasTitleEvals = FormulaUtils.ContainsPlaceholders(text);
            }

            if (!_hasTitleEvals.Value)
            {
                return text;
            }

            return FormulaUtils.ReplaceEvals(ec, text);
        }


        /// <summary>
        /// Returns a fully populated but empty button with a transparent background and an
        /// interaction of None; DetailDesign.GetDefaultTitleBar uses it for both right title-bar
        /// slots.
        /// </summary>
        public static ScreenDesignButton DefaultTitleBarButton()
        {
            return new ScreenDesignButton
            {
                Title = new ScreenDesignTranslationText(string.Empty),
                Style = ScreenDesignFontStyle.DefaultTitleBarButtonStyle(),
                BgColor = "transparent",
                Interaction = new ScreenDesignInteraction { InteractionType = InteractionType.None },
                Icon = string.Empty,
                Visibility = string.Empty
            };
        }
    }


    /// <summary>
    /// Settings for a REST call; the serialized key "message" maps to DialogMessage, which is
    /// translatable like other design text.
    /// </summary>
    [DataContract]
    public class ScreenDesignRESTRequest
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "verb")]
        public string Verb { get; set; }

        [DataMember(Name = "format")]
        public RESTFormat Format { get; set; }

        [DataMember(Name = "body")]
        public string Body { get; set; }

        [DataMember(Name = "message")]
        public ScreenDesignTranslationText DialogMessage { get; set; }

        [DataMember(Name = "formData")]
        public List<KeyValue> FormData { get; set; }

        [DataMember(Name = "headers")]
        public List<KeyValue> Headers { get; set; }
    }

    public static class IconSetExtensions
    {
        /// <summary>
        /// Built once for the class: the six sets listed here count as solid, and IsSolid returns
        /// false for any other IconSet value.
        /// </summary>
        static HashSet<IconSet> SolidIconSets = new HashSet<IconSet>
        {
            IconSet.Default,
            IconSet.IOSFilled,
            IconSet.IOSOutline,
            IconSet.Lollipop,
            IconSet.Win8,
            IconSet.Win10,
        };


        public static bool IsSolid(this IconSet iconSet)
        {
            return SolidIconSets.Contains(iconSet);
        }
    }
}

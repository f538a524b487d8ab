using System.Collections.Generic;
using System.Linq;

namespace NRosa.Core.Services.Locale
{
    /// <summary>
    /// The form's itext: per language, text id (with ";form" for other forms such as ";long")
    /// to text, and the current language.
    /// </summary>
    public class Localizer
    {
        private readonly Dictionary<string, Dictionary<string, string>> _texts = new Dictionary<string, Dictionary<string, string>>();
        private string _locale;

        internal string DefaultLocale { get; set; }

        internal string[] Locales => _texts.Keys.ToArray();

        internal void SetText(string locale, string textID, string text)
        {
            if (!_texts.TryGetValue(locale, out var table))
                _texts[locale] = table = new Dictionary<string, string>();
            table[textID] = text;
        }

        internal void SetLocale(string locale)
        {
            if (locale != null && _texts.ContainsKey(locale))
                _locale = locale;
        }

        public string GetLocale() => _locale;

        public string GetDefaultLocale() => DefaultLocale ?? _texts.Keys.FirstOrDefault();

        /// <summary>Text of "id" or "id;form" in locale, null when missing.</summary>
        public string GetRawText(string locale, string textID)
        {
            if (locale == null || textID == null || !_texts.TryGetValue(locale, out var table))
                return null;
            return table.TryGetValue(textID, out var text) ? text : null;
        }

        /// <summary>Text in the current language, then in the default one.</summary>
        internal string GetText(string textID)
        {
            return GetRawText(_locale ?? GetDefaultLocale(), textID) ?? GetRawText(GetDefaultLocale(), textID);
        }
    }
}

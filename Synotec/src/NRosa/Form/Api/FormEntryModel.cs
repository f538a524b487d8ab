using NRosa.Core.Model;

namespace NRosa.Form.Api
{
    /// <summary>The form being filled and whether it is opened read-only.</summary>
    public class FormEntryModel
    {
        public FormEntryModel(FormDef form, bool readOnlyMode)
        {
            Form = form;
            ReadOnlyMode = readOnlyMode;
        }

        public FormDef Form { get; }

        internal bool ReadOnlyMode { get; }

        /// <summary>itext languages, or null when the form has none.</summary>
        public string[] Languages
        {
            get
            {
                var locales = Form.GetLocalizer()?.Locales;
                return locales == null || locales.Length == 0 ? null : locales;
            }
        }

        public string Language => Form.GetLocalizer()?.GetLocale();
    }
}

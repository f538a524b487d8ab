using System;
using NRosa.Core.Model;
using NRosa.Core.Model.Instance;

namespace NRosa.Form.Api
{
    /// <summary>
    /// What is shown for one element of the form (group, repeat or question) at a FormIndex:
    /// its texts in the current language with placeholders filled.
    /// </summary>
    public class FormEntryCaption
    {
        protected FormDef _form;
        protected FormElementBase _element;
        protected FormIndex _index;

        public FormEntryCaption() { }

        internal FormEntryCaption(FormDef form, FormIndex index)
        {
            _form = form;
            _index = index;
            _element = form.GetChild(index);
        }

        public void SetForm(FormDef form) => _form = form;

        public void SetElement(FormElementBase element) => _element = element;

        /// <summary>The long label of textID (or the default one, or the inline label) with placeholders filled relative to reference.</summary>
        public string GetQuestionText(string textID, TreeReference reference)
        {
            var text = _form.GetIText(textID, "long") ?? _form.GetIText(textID, null) ?? _element?.LabelInnerText;
            return _form.FillTemplateString(text, reference);
        }

        public FormElementBase FormElement => _element;

        public FormIndex FormIndex => _index;

        internal TreeReference Reference => _index?.GetReference();

        public string DataName => Reference?.GetNameLast() ?? _element?.Bind?.TreeRef?.GetNameLast();

        public string TextID => _element?.TextID;

        internal string RawText(string form)
        {
            var text = _form.GetIText(TextID, form);
            return text ?? (form == null || form == "long" ? _element?.LabelInnerText : null);
        }

        protected string Fill(string text) => _form.FillTemplateString(text, Reference);

        public string QuestionText => Fill(RawText(null));

        public string LongText => Fill(_form.GetIText(TextID, "long") ?? RawText(null));

        /// <summary>Zero-based instance number of a repeat; 0 for other elements.</summary>
        public int Multiplicity => _index != null && _index.GetDepth() > 0 ? Math.Max(0, _index.InstanceAt(_index.GetDepth() - 1)) : 0;

        public bool HasRepeats => _element is GroupDef g && g.Repeat;

        public bool IsPage => FormDef.IsPageElement(_element);

        public bool IsGalleryWidget => _element?.IsGalleryWidget == true;

        /// <summary>Read from the element's or the nearest enclosing group's validationMode attribute; PageChange by default.</summary>
        public ValidationMode ValidationMode
        {
            get
            {
                for (var e = _element; e != null; e = e.Parent)
                    if (e.GetAttributeValue("validationMode") != null)
                        return e.GetAttributeValueEnum("validationMode", ValidationMode.PageChange);
                return ValidationMode.PageChange;
            }
        }
    }
}

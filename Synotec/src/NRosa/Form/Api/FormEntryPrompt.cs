/*
 * Exposes one question at a FormIndex to its widget; for a section, table or gallery group it
 * exposes the group's SectionQuestion. The answer and the enabled and required state come from the
 * instance node looked up once at construction. Texts come from FormDef itext, with placeholders
 * filled against the index's reference. Button, colour and style settings come from JSON or plain
 * attributes of the element. Choices are the static items, or data-source rows narrowed through
 * FormDef.InitializeDataSourceFilters. After Register, the prompt observes its node and passes
 * each state change to one widget until Unregister.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Data.Helper;
using NRosa.Core.Model.Instance;
using NRosa.Formmanager.View;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;

namespace NRosa.Form.Api
{
    /// <summary>
    /// A question at a FormIndex (sections, tables and galleries included): its answer, state,
    /// texts and the Synotec attributes the widgets read. Forwards state changes of its node to
    /// the registered widget.
    /// </summary>
    public class FormEntryPrompt : FormEntryCaption, IFormElementStateListener
    {
        /// <summary>
        /// Button settings are read from the attributes btn0 to btn4, so every button array below
        /// has five entries, null where a slot is unset.
        /// </summary>
        private const int ButtonSlots = 5;
        /// <summary>
        /// When true, IsReadOnly is true whatever the node's own state.
        /// </summary>
        private bool _readOnlyMode;
        /// <summary>
        /// Holds at most one widget; a second Register replaces the first.
        /// </summary>
        private IQuestionWidget _widget;

        /// <summary>
        /// Whatever FormDef.NodeOrTemplate returns for the index's reference. AnswerValue,
        /// DataType, IsRequired and Register tolerate it being null.
        /// </summary>
        public TreeElement mTreeElement;

        public FormEntryPrompt() { }

        internal FormEntryPrompt(FormDef form, FormIndex index, bool readOnlyMode) : base(form, index)
        {
            _readOnlyMode = readOnlyMode;
            mTreeElement = form.NodeOrTemplate(index.GetReference());
        }

        /// <summary>
        /// For a group, this is the SectionQuestion the parser builds only for groups that are
        /// neither repeats nor pages; otherwise it is null unless the element is itself a question.
        /// </summary>
        public QuestionDef Question => _element as QuestionDef ?? (_element as GroupDef)?.SectionQuestion;

        public IAnswerData AnswerValue => mTreeElement?.GetValue();

        /// <summary>The answer as shown: choice labels for selects, numbers in DisplayCulture when set; null when unanswered.</summary>
        public string AnswerText
        {
            get
            {
                var answer = AnswerValue;
                // Checks run in order: no value, one Selection, a list of Selections, a number
                // with a DisplayCulture, then the answer's own display text. Two selections
                // labelled Red and Blue give "Red, Blue".
                if (answer?.Value == null)
                    return null;
                if (answer.Value is Selection one)
                    return ChoiceText(one);
                if (answer.Value is List<Selection> many)
                    return string.Join(", ", many.Select(ChoiceText));
                if (DisplayCulture != null && (answer is DecimalData || answer is IntegerData))
                    return Convert.ToDouble(answer.Value).ToString(DisplayCulture);
                return answer.GetDisplayText();
            }
        }

        private string ChoiceText(Selection selection)
        {
            // A selection without an attached choice is matched by value against SelectChoices,
            // which runs any data-source filtering again.
            var choice = selection.choice ?? SelectChoices?.FirstOrDefault(c => c.Value() == selection.GetValue());
            if (choice == null)
                return selection.GetValue();
            var text = GetDisplayTextForChoice(choice, RowDisplayPosition.Title);
            // Falls back to the stored value when no choice matches or its label is empty.
            return string.IsNullOrEmpty(text) ? selection.GetValue() : text;
        }

        public string AppearanceHint => Question?.AppearanceAttr;

        public int ControlType => Question?.ControlType ?? Core.Model.Constants.CONTROL_UNTYPED;

        /// <summary>
        /// Checks _element, not Question, so a group reports DATATYPE_NULL even when it has a
        /// SectionQuestion.
        /// </summary>
        public int DataType => _element is QuestionDef ? mTreeElement?.DataType ?? Core.Model.Constants.DATATYPE_NULL : Core.Model.Constants.DATATYPE_NULL;

        /// <summary>
        /// Reflects only the node's enabled state, ignoring the read-only mode of the entry model.
        /// </summary>
        public bool IsReadOnlyIgnoreForce => mTreeElement != null && !mTreeElement.IsEnabled();

        public bool IsReadOnly => _readOnlyMode || IsReadOnlyIgnoreForce;

        public bool IsRequired => mTreeElement?.IsRequired() == true;

        public string ConstraintText => Fill(_form.GetConstraintMessage(Reference));

        public string InvalidMessage => Fill(_form.LocalizedAttribute(_element.GetAttributeValue("invalidText")));

        /// <summary>
        /// The hint's default itext form comes first, then the hint written inline in the layout.
        /// </summary>
        public string HelpTextRaw => _form.GetIText(_element.HintTextID, null) ?? _element.HintInnerText;

        public string HelpText => Fill(HelpTextRaw);

        public string LongTextRaw => _form.GetIText(TextID, "long") ?? RawText(null);

        public string PlaceholderText => Fill(_form.LocalizedAttribute(_element.GetAttributeValue("placeholder")));

        /// <summary>The label's image (itext form "image"), without the jr:// scheme.</summary>
        public string MediaFileName
        {
            get
            {
                var uri = _form.GetIText(TextID, "image") ?? _element.GetAttributeValue("image");
                if (string.IsNullOrEmpty(uri))
                    return null;
                int i = uri.StartsWith("jr://", StringComparison.Ordinal) ? uri.IndexOf('/', 5) : -1;
                return i >= 0 ? uri.Substring(i + 1) : uri;
            }
        }

        public string BgColor => _element.BgColor;

        public ScreenDesignFontStyle LabelStyle => _element.LabelStyle;

        public ScreenDesignFontStyle HintStyle => _element.FromJsonAttribute<ScreenDesignFontStyle>("hintStyle");

        /// <summary>
        /// Indexes outside 0 to 4 yield null, as does a slot whose attribute is missing.
        /// </summary>
        private ScreenDesignButton Button(int index) => index < 0 || index >= ButtonSlots ? null : _element.FromJsonAttribute<ScreenDesignButton>("btn" + index);

        public string[] BtnColors => Enumerable.Range(0, ButtonSlots).Select(i => Button(i)?.BgColor).ToArray();

        public ScreenDesignFontStyle[] BtnStyles => Enumerable.Range(0, ButtonSlots).Select(i => Button(i)?.Style).ToArray();

        public ScreenDesignInteraction[] Interactions => Enumerable.Range(0, ButtonSlots).Select(i => Button(i)?.Interaction).ToArray();

        /// <summary>Title of button index in the form's language (then English, then any); empty for an unused slot.</summary>
        public string GetBtnText(int index)
        {
            var title = Button(index)?.Title;
            if (title == null || title.Count == 0)
                return string.Empty;
            // Tries the current locale, then the DEFAULTLANG key, then the first value the title
            // enumerates.
            var locale = _form.GetLocalizer().GetLocale();
            if (locale != null && title.TryGetValue(locale, out var text))
                return text ?? string.Empty;
            if (title.TryGetValue(ScreenDesignTranslationText.DEFAULTLANG, out text))
                return text ?? string.Empty;
            return title.Values.First() ?? string.Empty;
        }

        public string GetColorHexFromAttribute(string attributeName, string defaultColor)
        {
            var hex = _element.GetAttributeValue(attributeName)?.NormaliseColorHex();
            // The default is returned as given; a normalised attribute value gets "#" prepended.
            return string.IsNullOrEmpty(hex) ? defaultColor : "#" + hex;
        }

        /// <summary>Static items, or the data source's choices narrowed by the question's filters.</summary>
        public List<SelectChoice> SelectChoices
        {
            get
            {
                var q = Question;
                if (q == null)
                    return new List<SelectChoice>();
                // Filtering applies only with a data source, at least one filter, and
                // InitializeDataSourceFilters returning true. Only filters marked InUse are passed
                // on, with alwaysShowValue as a one-element list or null.
                if (q.DataSource != null && HasDataSourceFilters && _form.InitializeDataSourceFilters(mTreeElement, q.DataSourceFilters, q.DataSource, null))
                {
                    var always = string.IsNullOrEmpty(q.AlwaysShowValueAttr) ? null : new List<string> { q.AlwaysShowValueAttr };
                    return q.DataSource.FilterChoices(q.DataSourceFilters.Where(f => f.InUse).ToList(), always, q.ValueColumn, null);
                }
                // Returns the question's static Choices (which the parser may have set from the
                // data source), then the source's own list, then an empty list. These are the
                // stored lists, not copies.
                return q.Choices ?? q.DataSource?.Choices ?? new List<SelectChoice>();
            }
        }

        public string GetDisplayTextForChoice(SelectChoice choice, RowDisplayPosition position)
        {
            // A data-source question lets the source decide the text for every position. Static
            // choices have only a title, so every other position gets an empty string.
            if (Question?.DataSource != null)
                return Question.DataSource.GetTextForDisplayAt(choice, position);
            if (position != RowDisplayPosition.Title)
                return string.Empty;
            return Fill(choice.GetRawDisplayText(_form));
        }

        public bool HasDataSourceFilters => Question?.DataSourceFilters?.Count > 0;

        /// <summary>The table or gallery group this question sits in, or null.</summary>
        public GroupDef ParentTableOrGallery
        {
            get
            {
                // Starts at the parent, so a table or gallery widget is not reported as its own
                // host.
                for (var e = _element?.Parent; e != null; e = e.Parent)
                    if (FormDef.IsTableHost(e))
                        return (GroupDef)e;
                return null;
            }
        }

        /// <summary>For a table or gallery widget, the index of its rows' repeat (first instance).</summary>
        public FormIndex TableIndex
        {
            get
            {
                if (!FormDef.IsTableHost(_element))
                    return null;
                // Appends the position of the host's first repeat child to the local path, and
                // instance 0 to the instances. Local [2,1] and instances [0,0], with the repeat at
                // child 3, give [2,1,3] and [0,0,0].
                int child = _element.Children.FindIndex(c => c is GroupDef g && g.Repeat);
                var local = _index.Local.Concat(new[] { child }).ToArray();
                var instances = _index.Instances.Concat(new[] { 0 }).ToArray();
                return _form.BuildIndex(local, instances);
            }
        }

        /// <summary>
        /// When null, AnswerText leaves numbers to the answer's own GetDisplayText.
        /// </summary>
        public CultureInfo DisplayCulture { get; set; }

        /// <summary>Question and answer side by side: layout "inline"; "block" stacks them; unset, side by side on tablets.</summary>
        public bool LayoutHorizontal(bool isTablet)
        {
            var layout = _element.GetAttributeValue("layout");
            if (string.IsNullOrEmpty(layout))
                return isTablet;
            // Only "inline" (any case) gives true, so "block" and any other non-empty value give
            // false.
            return string.Equals(layout, "inline", StringComparison.OrdinalIgnoreCase);
        }

        public string EvalFormula(string formula) => EvalFormula(formula, null);

        /// <summary>
        /// Formulas are evaluated against the prompt's own reference unless another context is
        /// given.
        /// </summary>
        public string EvalFormula(string formula, TreeReference contextRef) => _form.EvalExpression(formula, contextRef ?? Reference);

        public bool EvalFormulaBool(string formula) => _form.EvalExpressionBool(formula, Reference);

        public string EvalText(string text, TreeReference contextRef = null, bool decodeUnicode = false)
        {
            // A null text yields an empty string without calling the form.
            return text == null ? string.Empty : _form.EvalText(text, contextRef ?? Reference, _index, decodeUnicode);
        }

        /// <summary>Starts forwarding the node's state changes to widget.</summary>
        public void Register(IQuestionWidget widget)
        {
            // The widget is stored before observing, so a change reported during registration
            // already has a target. With no node, no changes ever arrive.
            _widget = widget;
            mTreeElement?.RegisterStateObserver(this);
        }

        public void Unregister()
        {
            // Stops observing before dropping the widget.
            mTreeElement?.UnregisterStateObserver(this);
            _widget = null;
        }

        /// <summary>
        /// Both overloads pass only the change flag on; the element that reported it is not used,
        /// and nothing happens without a registered widget.
        /// </summary>
        public void FormElementStateChanged(FormElementBase question, FormElementStateChange changeFlag) => _widget?.RefreshWidget(changeFlag);

        public void FormElementStateChanged(TreeElement question, FormElementStateChange changeFlag) => _widget?.RefreshWidget(changeFlag);
    }
}

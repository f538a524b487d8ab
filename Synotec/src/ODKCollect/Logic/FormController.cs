using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Form.Api;
using NRosa.Model.Xform;
using Synotec.Common.ServiceModel.Screens;

namespace ODKCollect.Logic
{
    /// <summary>
    /// Walks a form event by event (start, groups and pages, questions, repeat instances and
    /// "add another?" points, end), answers and validates questions, adds and deletes repeats,
    /// and writes the instance. Moving (JumpToIndex, Step*) only changes the current index.
    /// </summary>
    public class FormController
    {
        public const int FORM_START = Constants.EVENT_BEGINNING_OF_FORM;
        public const int FORM_END = Constants.EVENT_END_OF_FORM;
        public const int REPEAT_JUNCTURE = Constants.EVENT_PROMPT_NEW_REPEAT;
        public const int QUESTION_PROMPT = Constants.EVENT_QUESTION;
        public const int QUESTIONS_IN_RANGE = Constants.EVENT_GROUP;
        public const int REPEAT_JUNCTURE_NEXT = Constants.EVENT_REPEAT;
        public const ScreenDesignEvent FORM_START_Q1 = ScreenDesignEvent.OnLoad;

        private readonly FormEntryController _fec;
        private FormIndex _index = FormIndex.CreateBeginningOfFormIndex();

        public FormController(FormEntryController fec)
        {
            _fec = fec;
        }

        public FormDef FormDef => _fec.Model.Form;

        public FormInstance Instance => FormDef.Instance;

        public FormIndex FormIndex => _index;

        private bool ReadOnlyMode => _fec.Model.ReadOnlyMode;

        /// <summary>Designer revision written on the instance root ("rev").</summary>
        public int DesignerRev => int.TryParse(Instance.GetRoot()?.GetAttributeValue(null, "rev"), out var rev) ? rev : 0;

        public string Language
        {
            get => FormDef.GetLocalizer().GetLocale();
            set => FormDef.LocaleChanged(value, FormDef.GetLocalizer());
        }

        public string[] Languages => _fec.Model.Languages;

        #region events and stepping

        public int Event => GetEvent(_index);

        public int GetEvent(FormIndex index)
        {
            if (index.IsBeginningOfFormIndex())
                return FORM_START;
            if (index.IsEndOfFormIndex())
                return FORM_END;
            var e = FormDef.GetChild(index);
            // A table or gallery is one widget: its rows are answered through it, like a question.
            if (e is QuestionDef || FormDef.IsTableHost(e))
                return QUESTION_PROMPT;
            if (e is GroupDef g && g.Repeat)
                return index.InstanceAt(index.GetDepth() - 1) < RepeatCount(index) ? REPEAT_JUNCTURE_NEXT : REPEAT_JUNCTURE;
            return QUESTIONS_IN_RANGE;
        }

        /// <summary>Existing instances of the repeat at index.</summary>
        private int RepeatCount(FormIndex index)
        {
            var r = index.GetReference();
            var parent = FormDef.NodeOrTemplate(r.GetParentRef());
            return parent?.GetChildMultiplicity(r.GetNameLast()) ?? 0;
        }

        private FormIndex Build(IEnumerable<int> local, IEnumerable<int> instances) => FormDef.BuildIndex(local.ToArray(), instances.ToArray());

        private FormIndex Prefix(FormIndex index, int depth) => Build(index.Local.Take(depth), index.Instances.Take(depth));

        private FormIndex Child(FormIndex parent, int child, int instance) => Build(parent.Local.Concat(new[] { child }), parent.Instances.Concat(new[] { instance }));

        private static int FirstInstance(FormElementBase e) => e is GroupDef g && g.Repeat ? 0 : -1;

        private List<FormElementBase> ChildrenOf(FormIndex index) => (index.IsInForm ? FormDef.GetChild(index) : FormDef).Children;

        /// <summary>The index after index in document order (into its children when descend), before relevance.</summary>
        private FormIndex Next(FormIndex index, bool descend)
        {
            if (index.IsEndOfFormIndex())
                return index;
            if (index.IsBeginningOfFormIndex())
                return FormDef.Children.Count > 0 ? Child(index, 0, FirstInstance(FormDef.Children[0])) : FormIndex.CreateEndOfFormIndex();
            var e = FormDef.GetChild(index);
            if (descend && e is GroupDef g && g.Children.Count > 0 && !FormDef.IsTableHost(g)
                && (!g.Repeat || index.InstanceAt(index.GetDepth() - 1) < RepeatCount(index)))
                return Child(index, 0, FirstInstance(g.Children[0]));
            for (int level = index.GetDepth() - 1; level >= 0; level--)
            {
                var at = Prefix(index, level + 1);
                if (FormDef.GetChild(at) is GroupDef r && r.Repeat && at.InstanceAt(level) < RepeatCount(at))
                    return Build(at.Local, at.Instances.Take(level).Concat(new[] { at.InstanceAt(level) + 1 }));
                var parent = Prefix(index, level);
                var siblings = ChildrenOf(parent);
                if (index.LocalAt(level) + 1 < siblings.Count)
                    return Child(parent, index.LocalAt(level) + 1, FirstInstance(siblings[index.LocalAt(level) + 1]));
            }
            return FormIndex.CreateEndOfFormIndex();
        }

        /// <summary>The index before index in document order, before relevance.</summary>
        private FormIndex Previous(FormIndex index)
        {
            if (index.IsBeginningOfFormIndex())
                return index;
            if (index.IsEndOfFormIndex())
                return FormDef.Children.Count > 0 ? Last(Child(index, FormDef.Children.Count - 1, -1)) : FormIndex.CreateBeginningOfFormIndex();
            int level = index.GetDepth() - 1;
            if (FormDef.GetChild(index) is GroupDef r && r.Repeat && index.InstanceAt(level) > 0)
                return Last(Build(index.Local, index.Instances.Take(level).Concat(new[] { index.InstanceAt(level) - 1 })));
            if (index.LocalAt(level) > 0)
                return Last(Child(Prefix(index, level), index.LocalAt(level) - 1, -1));
            return level == 0 ? FormIndex.CreateBeginningOfFormIndex() : Prefix(index, level);
        }

        /// <summary>The last index in document order within the element at index (a repeat's "add another?" point for a repeat).</summary>
        private FormIndex Last(FormIndex index)
        {
            var e = FormDef.GetChild(index);
            int level = index.GetDepth() - 1;
            if (e is GroupDef r && r.Repeat && index.InstanceAt(level) < 0)
                return Build(index.Local, index.Instances.Take(level).Concat(new[] { RepeatCount(Build(index.Local, index.Instances.Take(level).Concat(new[] { 0 }))) }));
            if (!(e is GroupDef g) || g.Children.Count == 0 || FormDef.IsTableHost(g) || (g.Repeat && index.InstanceAt(level) >= RepeatCount(index)))
                return index;
            return Last(Child(index, g.Children.Count - 1, -1));
        }

        private int Step(FormIndex start, bool descend)
        {
            var index = start;
            while (true)
            {
                index = Next(index, descend);
                if (!index.IsInForm || IsIndexRelevant(index))
                    break;
                descend = false;
            }
            _index = index;
            return Event;
        }

        /// <summary>
        /// Moves to the next relevant event, into groups and pages. FormPR walks with false
        /// expecting the children of pages too, so both values step into them.
        /// </summary>
        public int StepToNextEvent(bool stepIntoGroups = true) => Step(_index, !_index.IsInForm || IsIndexRelevant(_index));

        public int StepToPreviousEvent()
        {
            var index = Previous(_index);
            while (index.IsInForm && !IsIndexRelevant(index))
                index = Previous(index);
            _index = index;
            return Event;
        }

        /// <summary>Moves past the contents of the current group to the next relevant event.</summary>
        public int StepOverGroup() => Step(_index, false);

        public int JumpToIndex(FormIndex index)
        {
            _index = index;
            return Event;
        }

        #endregion

        #region prompts and pages

        public FormEntryPrompt QuestionPrompt => GetQuestionPrompt(_index);

        public FormEntryPrompt GetQuestionPrompt(FormIndex index) => index.IsInForm ? new FormEntryPrompt(FormDef, index, ReadOnlyMode) : null;

        public FormEntryCaption CaptionPrompt => Caption(_index);

        private FormEntryCaption Caption(FormIndex index) => index != null && index.IsInForm ? new FormEntryCaption(FormDef, index) : null;

        /// <summary>
        /// The prompts shown on the page at index (the current one when null): the questions of
        /// the page, each nested group as a section widget followed by its questions, tables and
        /// galleries as one widget each. A repeat index gives the prompts of its row. Empty when
        /// none of them is relevant.
        /// </summary>
        public FormEntryPrompt[] GetQuestionPrompts(FormIndex index = null)
        {
            index = index ?? _index;
            if (!index.IsInForm)
                return new FormEntryPrompt[0];
            var e = FormDef.GetChild(index);
            var page = index;
            if (e is QuestionDef)
            {
                var enclosing = Enumerable.Range(1, index.GetDepth() - 1).Reverse().Select(d => Prefix(index, d)).FirstOrDefault(p => FormDef.IsPageElement(FormDef.GetChild(p)));
                if (enclosing == null)
                    return new[] { GetQuestionPrompt(index) };
                page = enclosing;
            }
            else if (e is GroupDef g && g.Repeat && index.InstanceAt(index.GetDepth() - 1) < 0)
                page = Build(index.Local, index.Instances.Take(index.GetDepth() - 1).Concat(new[] { 0 }));
            var prompts = new List<FormEntryPrompt>();
            CollectPrompts(page, prompts);
            return prompts.Any(p => IsIndexRelevant(p.FormIndex)) ? prompts.ToArray() : new FormEntryPrompt[0];
        }

        private void CollectPrompts(FormIndex group, List<FormEntryPrompt> prompts)
        {
            var children = FormDef.GetChild(group).Children;
            for (int i = 0; i < children.Count; i++)
            {
                var c = children[i];
                var index = Child(group, i, FirstInstance(c));
                if (c is QuestionDef)
                    prompts.Add(GetQuestionPrompt(index));
                else if (c is GroupDef g && !g.Repeat)
                {
                    if (!FormDef.IsPageElement(g))
                        prompts.Add(GetQuestionPrompt(index));
                    if (!FormDef.IsTableHost(g))
                        CollectPrompts(index, prompts);
                }
            }
        }

        /// <summary>Indexes of the elements enclosing the current one (itself included when orSelf), outermost first.</summary>
        private IEnumerable<FormIndex> Ancestors(bool orSelf)
        {
            if (!_index.IsInForm)
                yield break;
            for (int d = 1; d <= _index.GetDepth() - (orSelf ? 0 : 1); d++)
                yield return Prefix(_index, d);
        }

        /// <summary>The innermost page holding the current index, or the current question when it is on no page.</summary>
        public FormEntryCaption CurrentPage
        {
            get
            {
                var page = Ancestors(true).LastOrDefault(i => FormDef.IsPageElement(FormDef.GetChild(i)));
                return Caption(page ?? (FormDef.GetChild(_index) is QuestionDef ? _index : null));
            }
        }

        public FormEntryCaption CurrentTopLevelPage
        {
            get
            {
                var page = Ancestors(true).FirstOrDefault(i => FormDef.IsPageElement(FormDef.GetChild(i)));
                return Caption(page ?? (FormDef.GetChild(_index) is QuestionDef ? _index : null));
            }
        }

        public bool CurrentPageIsRepeatableGroup
        {
            get
            {
                var page = CurrentPage?.FormElement;
                return page is GroupDef g && (g.Repeat || g.Parent is GroupDef p && p.Repeat);
            }
        }

        /// <summary>The current group is shown as one page, or the current question lies on one.</summary>
        public bool IndexIsInFieldList
        {
            get
            {
                var e = FormDef.GetChild(_index);
                if (e is GroupDef)
                    return FormDef.IsPageElement(e);
                return e != null && Ancestors(false).Any(i => FormDef.IsPageElement(FormDef.GetChild(i)));
            }
        }

        public bool IsIndexReadonly(FormIndex index)
        {
            if (ReadOnlyMode)
                return true;
            var node = index.IsInForm ? FormDef.NodeOrTemplate(index.GetReference()) : null;
            return node != null && !node.IsEnabled();
        }

        public bool IsIndexRelevant(FormIndex index)
        {
            if (!index.IsInForm)
                return true;
            return FormDef.NodeOrTemplate(index.GetReference())?.IsRelevant() ?? true;
        }

        public FormEntryCaption[] GetGroupsForCurrentIndex()
        {
            return Ancestors(false).Where(i => FormDef.GetChild(i) is GroupDef).Select(Caption).ToArray();
        }

        public FormElementBase LastGroup => Ancestors(true).Select(i => FormDef.GetChild(i)).LastOrDefault(e => e is GroupDef);

        private FormIndex LastRepeatIndex => Ancestors(true).LastOrDefault(i => FormDef.GetChild(i) is GroupDef g && g.Repeat);

        public FormEntryCaption LastRepeatGroup => Caption(LastRepeatIndex);

        public string LastGroupText => LastRepeatGroup?.LongText;

        /// <summary>Instance number at the innermost repeat: at an "add another?" point, the number of instances; -1 outside repeats.</summary>
        public int LastRepeatCount
        {
            get
            {
                var r = LastRepeatIndex;
                return r == null ? -1 : r.InstanceAt(r.GetDepth() - 1);
            }
        }

        public int LastRepeatGroupRepeatCount
        {
            get
            {
                var r = LastRepeatIndex;
                return r == null ? 0 : RepeatCount(r);
            }
        }

        #endregion

        #region repeats

        /// <summary>Adds an instance at the current "add another?" point (of the innermost repeat) and moves to it.</summary>
        public void NewRepeat()
        {
            var r = LastRepeatIndex;
            if (r == null)
                return;
            int level = r.GetDepth() - 1;
            var juncture = Build(r.Local, r.Instances.Take(level).Concat(new[] { RepeatCount(r) }));
            var reference = juncture.GetReference();
            var parent = FormDef.Instance.ResolveReference(reference.GetParentRef());
            if (parent == null)
                throw new InvalidOperationException("Cannot add a repeat under " + reference.GetParentRef());
            FormDef.CreateRepeatInstance(parent, reference.GetNameLast());
            FormDef.RepeatsChanged();
            _index = juncture;
        }

        /// <summary>Deletes the current instance of the innermost repeat; the index then points at the instance that took its place (or the "add another?" point).</summary>
        public void DeleteRepeat()
        {
            var r = LastRepeatIndex;
            if (r == null || r.InstanceAt(r.GetDepth() - 1) >= RepeatCount(r))
                return;
            var node = FormDef.Instance.ResolveReference(r.GetReference());
            node?.Parent?.RemoveChild(node);
            FormDef.RepeatsChanged();
            _index = Build(r.Local, r.Instances);
        }

        #endregion

        #region answers

        private TreeElement Node(FormIndex index) => index.IsInForm && FormDef.GetChild(index) is QuestionDef ? FormDef.Instance.ResolveReference(index.GetReference()) : null;

        private QuestionDef QuestionAt(FormIndex index) => FormDef.GetChild(index) as QuestionDef;

        /// <summary>Checks required and constraint, then stores the answer (re-running dependants if it changed).</summary>
        public AnswerValidationResult AnswerQuestion(IAnswerData data, bool midSurvey)
        {
            var node = Node(_index);
            var result = FormDef.Validate(node, data, QuestionAt(_index));
            if (result == AnswerValidationResult.OK && node != null)
                FormDef.SetValue(node, data, false);
            return result;
        }

        /// <summary>Stores the answer without checks; forceTrigger re-runs dependants even when unchanged.</summary>
        public AnswerValidationResult SaveAnswer(FormIndex index, IAnswerData data, bool forceTrigger)
        {
            var node = Node(index);
            if (node != null)
                FormDef.SetValue(node, data, forceTrigger);
            return AnswerValidationResult.OK;
        }

        public AnswerValidationResult ValidateAnswer(FormIndex index, IAnswerData data)
        {
            return FormDef.Validate(Node(index), data, QuestionAt(index));
        }

        #endregion

        #region saving

        /// <summary>Sets the end-of-entry preloads (jr:preload timestamp, end).</summary>
        public void PostProcessInstance() => FormDef.PostProcessInstance();

        /// <summary>The instance XML, every node written through visitor.SerializeNode.</summary>
        public string GetSubmissionXml(XFormSerializingVisitor visitor)
        {
            var root = visitor.SerializeNode(Instance.GetRoot());
            return root?.ToString(SaveOptions.DisableFormatting) ?? string.Empty;
        }

        #endregion
    }
}

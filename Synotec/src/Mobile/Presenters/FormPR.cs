/*
 * Runs a data-entry form screen: it loads a form definition and its saved entry into a form
 * controller, then walks the controller's event stream (start, question, group, repeat juncture,
 * end) to build one page at a time from widget presenters. Navigation (MoveNext, MovePrevious,
 * JumpTo by data name or index, table jumps) moves the controller's shared current index, saves
 * the current screen's answers before leaving it, and rebuilds the page through RefreshCurrentView
 * or CreateView. Validation, table rows, the pages tab and field recalculation also move that
 * index and put it back afterwards. Load must succeed first, since most methods dereference the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ServiceStack;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Instance;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using NRosa.Model.Xform;
using NRosa.Xpath;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Workers;
using Synotec.Mobile.Logic;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;
using static Synotec.Mobile.UI.VirtualUI;
using Synotec.Mobile.Utils;
using ODKCollect.Logic;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.Presenters.FormWidgets;
using ServiceStack.Logging;

namespace Synotec.Mobile.Presenters
{
	/// <summary>
	/// Screen presenter that is also the error context (it adds form and entry ids to exceptions),
	/// the listener for element state changes (relevance changes rebuild the pages tab) and the
	/// object FormSaveToDisk saves from.
	/// </summary>
	public class FormPR : ScreenPresenterBase<FormScreen, FormVPage>, IErrorContext, IFormElementStateListener, Workers.IFormSaveSource
	{
		/// <summary>
		/// Id of the entry being edited. It stays default for a new entry until InitFormEntry
		/// creates the entry and stores its id, so later reloads open the same entry as an existing
		/// one.
		/// </summary>
		private Guid _entryGuid;
		#region Parameters for Applying Initial Cascade Down
		/// <summary>
		/// Key/value pairs passed in when the screen opens. They go to the loader as prepopulated
		/// parameters, and a "_title" key overrides the screen title.
		/// </summary>
		private List<KeyValue> _fieldParams;
		#endregion
		/// <summary>
		/// Cached title bar design. It is kept only once the form definition exists, so that a call
		/// made before loading does not freeze a design with no buttons.
		/// </summary>
		private FormDesignControl _titleBar;
		private FormController _fc;
		/// <summary>
		/// Set only for new entries when the user remembers answers. LoadNRosa prefers it over the
		/// entry's own instance path, so the new entry starts from the remembered answers.
		/// </summary>
		private string _rememberedInstancePath;
		/// <summary>
		/// REST widgets collected while Load builds the first view. Their requests run right after
		/// that view is shown, then the list is cleared.
		/// </summary>
		private List<RestWidgetPR> _onLoadRestWidgets;
		/// <summary>
		/// Data names an interaction asked to reload on return. HandleInteractionInternal fills the
		/// list, RecalculateFields reads it and ReloadInternal clears it.
		/// </summary>
		private List<string> _dataNamesToReload;
		/// <summary>
		/// CreateView records it when it skips the start view, and SetCurrentView hides the
		/// Previous button on that index.
		/// </summary>
		private FormIndex _firstQuestionIndex; // The question of the first screen, might be different from BeginningOfFormIndex if 'hideSplash' is true

		/// <summary>
		/// Expressions are evaluated against the loaded form's own context so they can see form
		/// data. Before loading, the base context is used.
		/// </summary>
		protected override EvaluationContext EvalContext => _fc?.FormDef?.exprEvalContext ?? base.EvalContext;
		private bool IsReadOnlyMode { get; set; }
		/// <summary>
		/// A "_title" field parameter wins, then the screen model's name, then an empty string.
		/// </summary>
		private string FormTitle { get { return _fieldParams?.FirstOrDefault(kv => "_title" == kv.Key)?.Val ?? Model?.Name ?? string.Empty; } }
		public bool IsHistoryMode { get; set; }
		public bool IsExistingEntry { get; private set; }
		public bool IsHistoryViewMode { get { return IsHistoryMode && IsReadOnlyMode; } }
		public bool IsHistoryEditMode { get { return IsHistoryMode && !IsReadOnlyMode; } }
		/// <summary>
		/// True once an interaction has named data names to reload, which tells the caller to run a
		/// reload with recalculation on return.
		/// </summary>
		public bool ReloadOnReturn { get { return _dataNamesToReload.HasValues(); } }

		/// <summary>
		/// A fourth parameter switches on history mode, and its boolean value chooses between
		/// read-only viewing and editing. A null first parameter leaves _entryGuid at its default,
		/// which InitFormEntry treats as a new entry.
		/// </summary>
		protected override void InitialiseModel(object[] parameters)
		{
			// parameters[0] = EntryId (if existing)
			// parameters[1] = FormScreen
			// parameters[2] = _fieldParams
			if (parameters[0] != null) _entryGuid = (Guid)parameters[0];
			// The "as" cast leaves Model null for anything that is not a FormScreen. Load then
			// reports the screen as not found.
			Model = (parameters[1] as FormScreen);
			if (parameters.Length > 2) _fieldParams = (parameters[2] as List<KeyValue>);
			if (parameters.Length > 3)
			{
				// parameters[3] = IsReadOnlyMode
				IsReadOnlyMode = (bool)parameters[3];
				IsHistoryMode = true;
			}
			Title = FormTitle;
		}

		protected override void InitialisePage()
		{
			base.InitialisePage();
			var page = Page;
			// Visibility is supplied as a function, so the tab scroller follows the current number
			// of page tabs each time the UI is updated.
			page.TabScroller.VisibleFn = vv => { return (page.PagesTab.Count > 0); };
		}

		/// <summary>
		/// On the first resume the form is loaded and its view is built. On later resumes the
		/// existing content is either left as it is (the SkipRefreshView flag, which is reset here)
		/// or set again so that the navigation state is recomputed.
		/// </summary>
		public override void OnResume()
		{
			IsReady = false;
			if (!IsLoaded)
			{
				// Load(true) builds the view itself and sets IsReady, so the re-show branch below
				// is skipped on the first resume.
				SetBusy(true, T.Loading);
				Load(true);
				IsReady = true;
			}
			base.OnResume();
			Page.NavBar.UpdateUI(false);
			if (SkipRefreshView)
			{
				SkipRefreshView = false;
				IsReady = true;
				return;
			}
			if (!IsReady) // IsLoaded already set if orientation change
			{
				// The page already on screen is set again rather than rebuilt. SetCurrentView
				// recalculates the nav buttons and the tabs without creating new widgets.
				SetCurrentView(Page.ContentHost.Children[0] as VLayout, TransitionAnimation.Fade);
				IsReady = true;
			}
		}

		public void Reload(bool callerIsBackground, bool force, bool reloadDataNames)
		{
			// Runs through the background worker, so the caller returns before the reload has
			// happened.
			BgWorker.Schedule(() => { ReloadInternal(callerIsBackground, force, reloadDataNames); });
		}

		protected override bool ReloadInternal(bool callerIsBackground, bool force)
		{
			// Plain reloads never run the data-name recalculation.
			return ReloadInternal(callerIsBackground, force, false);
		}

		protected bool ReloadInternal(bool callerIsBackground, bool force, bool reloadDataNames)
		{
			// Stops when the base declines the reload. It also returns false for background
			// callers even when the base agreed, so they never trigger the save-and-reload below.
			if (!base.ReloadInternal(callerIsBackground, force)) return false;
			if (callerIsBackground) return false;

			// Load goes back through InitFormEntry, which marks an entry that has an id as
			// existing. The value captured here is restored after loading, so a still-new entry
			// keeps counting as new and exiting without saving can still delete it.
			var isExistingEntry = !FormEntry.IsNew;

			// The index is taken from the old controller before Load replaces it, and it is used
			// afterwards to return to the same place in the new controller.
			var currentIndex = _fc.FormIndex;
			// Saving without constraint checks writes the current answers to disk, so Load reads
			// them back. If the save fails, the form stays where it is.
			if (!SaveAnswersForCurrentScreen(false)) return false;

			SetBusy(true, T.Loading);
			// Load(false) builds no view. The JumpTo below draws the page once the index has been
			// restored.
			if (!Load(false)) return false;

			IsExistingEntry = isExistingEntry;
			if (!reloadDataNames)
			{
				JumpTo(currentIndex, false, TransitionAnimation.Fade);
				return true;
			}
			try
			{
				// Recalculation walks the whole form, so it runs before the jump back to the saved
				// index.
				RecalculateFields();
				JumpTo(currentIndex, false, TransitionAnimation.Fade);
			}
			catch (Exception e)
			{
				ShowCriticalError(e.Message.StripSynotecMentions(), e);
			}
			finally
			{
				// Runs on success and on failure alike, so ReloadOnReturn becomes false and a
				// failed recalculation is not retried on the next return.
				_dataNamesToReload.Clear();
				SetBusy(false);
			}
			return true;
		}

		/// <summary>
		/// Recursively loop through fields in form and call a query if the field is a RESTful choice field.
		/// This is usually call to after the form entry has been loaded.
		/// </summary>
		private void RecalculateFields()
		{
			// Walks the form from its start. For a listed group it refills every select question
			// inside that group. For a listed question it refills that question. Names the walk
			// did not record are re-triggered directly on the instance afterwards.
			if (!_dataNamesToReload.HasValues()) return;
			// Names come from splitting on ',' or ';' and may carry spaces. For example "a, b"
			// becomes "a" and "b".
			_dataNamesToReload = _dataNamesToReload.Select(s => s.Trim()).ToList();
			// A single entry "all", in any case, matches every group and question.
			var allRef = _dataNamesToReload.Count == 1 && _dataNamesToReload.First().FastEqualsIgnoreCase("all");
			var reloadedDataNames = new System.Collections.Generic.List<string>();
			// This moves the controller's current index. ReloadInternal jumps back to its saved
			// index afterwards.
			_fc.JumpToIndex(FormIndex.CreateBeginningOfFormIndex());
			int evt = -1;
			while (evt != FormController.FORM_END)
			{
				evt = _fc.StepToNextEvent(false);
				if (evt == FormController.FORM_END) break;
				if (evt == FormController.QUESTIONS_IN_RANGE && (allRef || _dataNamesToReload.Contains(_fc.CaptionPrompt.DataName, StringComparer.OrdinalIgnoreCase)))
				{
					var index = _fc.FormIndex;
					evt = _fc.StepToNextEvent(false);
					// Events inside the group have a deeper index. The loop therefore stops at the
					// first event no deeper than the group, which is the first event after it.
					while (_fc.FormIndex.GetDepth() > index.GetDepth())
					{
						// refill choices for all child Select Questions
						if (evt == FormController.QUESTION_PROMPT)
						{
							SetChoicesForQuestion(_fc.QuestionPrompt);
						}
						// step to next event
						evt = _fc.StepToNextEvent(false);
					}
					// Stepping back one event undoes the inner loop's overshoot, so the outer
					// StepToNextEvent lands again on the event that follows the group instead of
					// skipping it.
					_fc.StepToPreviousEvent();
					// Recorded so the fallback loop below does not trigger this name a second
					// time.
					reloadedDataNames.Add(_fc.CaptionPrompt.DataName);
				}
				else if (evt == FormController.QUESTION_PROMPT && (allRef || _dataNamesToReload.Contains(_fc.QuestionPrompt.DataName, StringComparer.OrdinalIgnoreCase)))
				{
					SetChoicesForQuestion(_fc.QuestionPrompt);
					reloadedDataNames.Add(_fc.CaptionPrompt.DataName);
				}
			}
			// Both branches save the question's current answer with forceTrigger set and no
			// constraint checks, which reruns the calculations that depend on it. Non-REST selects
			// first re-initialise the triggerables for their own reference so their choices are
			// rebuilt.
			void SetChoicesForQuestion(FormEntryPrompt prompt)
			{
				// For REST Datasources, we must reload them after Xpath recalculation as ChoicesSuperWidgetPR.Initialise
				// was already called by then. The Recalculation may have changed Xpaths directly affecting REST params.
				// Just reloading RESTful forms on change does not work if the form as a whole was pre-loaded before something affects the params.
				if (prompt.Question.DataSource != null)
				{
					// We want to save the answer but not check for constraint matches.
					SaveAnswer(prompt.AnswerValue, prompt.FormIndex, false, true);
				}
				// For non REST questions (regular drop down select).
				else
				{
					_fc.FormDef.InitializeTriggerables(prompt.mTreeElement.GetRef(), true);
					// We want to save the answer but not check for constraint matches.
					SaveAnswer(prompt.AnswerValue, prompt.FormIndex, false, true);
				}
			}
			// Case-insensitive fallback for listed names the walk did not record as a group or a
			// question.
			foreach (var dataName in _dataNamesToReload.Where(d => !reloadedDataNames.Any(r => r.FastEqualsIgnoreCase(d))))
			{
				var formRef = _fc.FormDef.Instance.GetRefForDataName(dataName);
				// Unknown data names are skipped.
				if (formRef == null) continue;
				_fc.FormDef.InitializeTriggerablesForDataName(dataName, true);
				// An unambiguous reference resolves to a single element. Setting its own value
				// again fires every trigger that depends on it.
				if (!formRef.IsAmbiguous())
				{
					var formEl = _fc.FormDef.Instance.ResolveReference(formRef);
					_fc.FormDef.SetAnswerAndTriggerAll(formEl.GetValue(), formRef, formEl, true);
					continue;
				}
				// An ambiguous reference means the field repeats. For a field such as
				// /data/row/qty, all "row" children of /data are taken and each row's "qty" is set
				// again. Rows without that child are skipped.
				var parentRef = formRef.GetParentRef();
				var grandParentRef = parentRef.GetParentRef();
				var rowEls = _fc.FormDef.Instance.ResolveReference(grandParentRef).GetChildrenWithName(parentRef.GetNameLast());
				foreach (var rowEl in rowEls)
				{
					var formEl = rowEl.GetChild(dataName, 0);
					if (formEl == null) continue;
					_fc.FormDef.SetAnswerAndTriggerAll(formEl.GetValue(), formEl.GetRef(), formEl, true);
				}
			}
		}

		/// <summary>
		/// Builds the title bar from four JSON attributes of the form definition. Each visibility
		/// formula has its single- and double-quote escapes removed so it can be parsed as XPath.
		/// With no controller, the buttons stay null.
		/// </summary>
		protected override ScreenDesignControlBase GetNavBarDesign()
		{
			if (_titleBar != null) return _titleBar;
			var titleBar = new FormDesignControl()
			{
				Title = new ScreenDesignTranslationText(this.Title, true),
				TitleLeftBtn0 = _fc?.FormDef?.FromJsonAttribute<ScreenDesignButton>("titleLeftBtn0"),
				TitleLeftBtn1 = _fc?.FormDef?.FromJsonAttribute<ScreenDesignButton>("titleLeftBtn1"),
				TitleRightBtn0 = _fc?.FormDef?.FromJsonAttribute<ScreenDesignButton>("titleRightBtn0"),
				TitleRightBtn1 = _fc?.FormDef?.FromJsonAttribute<ScreenDesignButton>("titleRightBtn1")
			};
			if (titleBar?.TitleLeftBtn0?.Visibility.HasValue() == true)
				titleBar.TitleLeftBtn0.Visibility = titleBar.TitleLeftBtn0.Visibility.Unescape(StringEscapeType.SingleQuote).Unescape(StringEscapeType.DoubleQuote);
			if (titleBar?.TitleLeftBtn1?.Visibility.HasValue() == true)
				titleBar.TitleLeftBtn1.Visibility = titleBar.TitleLeftBtn1.Visibility.Unescape(StringEscapeType.SingleQuote).Unescape(StringEscapeType.DoubleQuote);
			if (titleBar?.TitleRightBtn0?.Visibility.HasValue() == true)
				titleBar.TitleRightBtn0.Visibility = titleBar.TitleRightBtn0.Visibility.Unescape(StringEscapeType.SingleQuote).Unescape(StringEscapeType.DoubleQuote);
			if (titleBar?.TitleRightBtn1?.Visibility.HasValue() == true)
				titleBar.TitleRightBtn1.Visibility = titleBar.TitleRightBtn1.Visibility.Unescape(StringEscapeType.SingleQuote).Unescape(StringEscapeType.DoubleQuote);
			// Not cached before the form definition exists, so the next call after loading reads
			// the real buttons.
			if (this._fc?.FormDef == null) return titleBar;
			_titleBar = titleBar;
			return _titleBar;
		}

		protected override bool EvalBoolean(string formula)
		{
			// An empty formula counts as true, so a button with no condition is shown.
			if (string.IsNullOrEmpty(formula)) return true;
			try
			{
				var exp = new XPathConditional(formula);
				return exp.Eval(_fc.Instance, EvalContext);
			}
			catch (Exception e)
			{
				// Parse and evaluation errors are logged and count as false.
				AppConfig.Logger.Error("EvalExpressionBool", e);
			}
			return false;
		}


		protected override void SetNavBar()
		{
			// A button is hidden when CanDisplayButton rejects it. JumpPage buttons that target
			// ":prev:" or ":next:" also follow ShowPrevious and ShowNext. Every other button that
			// passes the first check is shown.
			bool showButton(ScreenDesignButton btn)
			{
				if (!CanDisplayButton(btn)) return false;
				var interaction = btn.Interaction;
				if (interaction == null || interaction.InteractionType != InteractionType.JumpPage || interaction.InteractScreen.IsNullOrEmpty())
					return true;
				if (!ShowPrevious && interaction.InteractScreen == ":prev:") return false;
				if (!ShowNext && interaction.InteractScreen == ":next:") return false;
				return true;
			}
			base.SetNavBar();
			// The legacy title bar replaces the designed buttons with a fixed Exit button
			// (ExitAllScreens, which opens the quit dialog) and previous and next arrows.
			if (this.UseLegacyTitleBar)
			{
				_navLeft0 = new ScreenDesignButton()
				{
					Title = new ScreenDesignTranslationText("Exit", true),
					Icon = string.Empty,
					Style = new ScreenDesignFontStyle() { Color = AppConfig.CurrentTitleTextColor, Decor = ScreenDesignFontDecor.Bold },
					Interaction = new ScreenDesignInteraction() { InteractionType = InteractionType.ExitAllScreens }
				};
				_navRight0 = new ScreenDesignButton()
				{
					Title = new ScreenDesignTranslationText(string.Empty, true),
					Icon = SystemIcon.ArrowLeft.ToString(),
					Style = ScreenDesignFontStyle.DefaultTitleBarButtonStyle(),
					Interaction = new ScreenDesignInteraction() { InteractionType = InteractionType.JumpPage, InteractScreen = ":prev:" }
				};
				_navRight1 = new ScreenDesignButton()
				{
					Title = new ScreenDesignTranslationText(string.Empty, true),
					Icon = SystemIcon.ArrowRight.ToString(),
					Style = ScreenDesignFontStyle.DefaultTitleBarButtonStyle(),
					Interaction = new ScreenDesignInteraction() { InteractionType = InteractionType.JumpPage, InteractScreen = ":next:" }
				};
				ScreenDesignUtils.ApplyDesign(Page.NavBar.LeftBtn0, _navLeft0, Size.NavBar);
				ScreenDesignUtils.ApplyDesign(Page.NavBar.RightBtn0, _navRight0, Size.NavBar, 2); // right btn0 at position 2
				ScreenDesignUtils.ApplyDesign(Page.NavBar.RightBtn1, _navRight1, Size.NavBar, 3); // right btn1 at position 3
			}
			// Visibility is set after the designs are applied, so it overrides whatever the base
			// or the legacy setup chose.
			Page.NavBar.LeftBtn0.Visible = showButton(_navLeft0);
			Page.NavBar.LeftBtn1.Visible = showButton(_navLeft1);
			Page.NavBar.RightBtn0.Visible = showButton(_navRight0);
			Page.NavBar.RightBtn1.Visible = showButton(_navRight1);
		}

		protected override void NavBackBtnTapped()
		{
			// The back button never leaves at once. It goes through the quit dialog, which decides
			// about saving.
			ShowQuitDialog();
		}

		protected override void NavBtnTapped(int btnIndex)
		{
			// Maps button positions 0 to 3 onto the two left and two right buttons. Any other
			// index does nothing.
			ScreenDesignButton btn = btnIndex switch { 0 => _navLeft0, 1 => _navLeft1, 2 => _navRight0, 3 => _navRight1, _ => null };
			if (btn == null) return;
			BgWorker.RunWhenNotBusy(() =>
			{
				// Only form-level interactions are handled here. With isFormInteractionOnly set,
				// the others return false and fall through to the base handler.
				if (HandleInteractionInternal(btn.Interaction, _fc.FormIndex, null, true)) return;
				base.NavBtnTapped(btnIndex);
			});
		}

		public bool IsLoaded { get; protected set; }

		public bool Load(bool refreshView = true)
		{
			// Load order: model check, user type check, title, optional location capture, entry
			// and controller loading, then the optional first view. Each failure clears busy,
			// shows a critical error and returns false.
			if (Model == null)
			{
				SetBusy(false);
				ShowCriticalError(T.ScreenCouldNotBeFound, null);
				return false;
			}
			// The check only applies when both the required type and the user's type are known.
			// Otherwise the form opens.
			if (Model.BaseConfig?.UserTypeReqd != null && AppConfig.User?.Config?.UserType != null)
			{
				if (!(AppConfig.User.Config.UserType.Value.IsSameOrHigher(Model.BaseConfig.UserTypeReqd.Value)))
				{
					SetBusy(false);
					ShowCriticalError(T.UpgradeUserType, null);
					return false;
				}
			}
			Title = FormTitle;
			if (Model.Config.LogUserLocation)
			{
				AppConfig.Geo.CaptureLocation(null, 30, 5, false);
			}
			string errors;
			try
			{
				// Exceptions from entry or controller loading become the error text, like the
				// loader's own message.
				InitFormEntry();
				errors = LoadNRosa();
			}
			catch (Exception e)
			{
				AppConfig.Logger.Error(e, null, false, "Load");
				errors = e.Message;
			}
			if (errors.HasValue())
			{
				SetBusy(false);
				// Long errors are cut to 120 characters. For example, a 300-character message
				// shows only its first 120.
				errors = errors.Substring(0, Math.Min(errors.Length, 120));
				ShowCriticalError(errors, null);
				return false; ;
			}
			// Set before the view is built, so a failure while building still leaves the form
			// counted as loaded.
			IsLoaded = true;
			if (!refreshView) return true;
			try
			{
				// The list must exist before the view is built, because CreateWidgetPR adds REST
				// widgets to it. Their requests run only after the view is showing.
				_onLoadRestWidgets = new List<RestWidgetPR>();
				RefreshCurrentView(TransitionAnimation.Fade);
				foreach (var rest in _onLoadRestWidgets)
				{
					rest.TryExecuteRequest();
				}
				_onLoadRestWidgets.Clear();
			}
			catch (Exception e)
			{
				SetBusy(false);
				// View-building errors are cut to 200 characters.
				errors = e.Message.Substring(0, Math.Min(e.Message.Length, 200));
				ShowCriticalError(errors, null);
				return false;
			}
			return true;
		}

		private string LoadNRosa()
		{
			// Registers the XForms module before the loader parses the definition.
			new XFormsModule().RegisterModule();

			var loader = new Workers.FormLoader();
			// Remembered answers take precedence, and the entry's own instance XML is used
			// otherwise.
			var resumePath = _rememberedInstancePath;
			if (string.IsNullOrEmpty(resumePath))
			{
				resumePath = FormEntry.InstanceXmlPath;
			}
			_fc = loader.LoadForm(
				  this.Model
				, resumePath // XML Intance Path to Recover progress
				, this._fieldParams // Prepopulated Form Parameters
				, this.FormEntry.Id
				, this.FormEntry.StepResults
				, this.IsReadOnlyMode
				, this.BgWorker
				);
			// A null controller means loading failed. The loader's message is returned and Load
			// shows it.
			if (_fc == null)
			{
				return loader.ErrorMessage;
			}
			// Starts from "eng" and switches to the app language only when the form offers it.
			_fc.Language = "eng";
			if (_fc.Language != AppConfig.Language && _fc.Languages.HasValues() && _fc.Languages.Contains(AppConfig.Language))
				_fc.Language = AppConfig.Language;
			// Populate extra static controls from form controls
			GetNavBarDesign();
			// For newer designer revisions, each title button's visibility formula is registered
			// as an external condition on the instance root. Answer changes then call SetNavBar to
			// re-evaluate the buttons.
			if (Model.BaseConfig.DesignerRev >= 105)
			{
				var designerParamList = new List<string>();
				if (this._titleBar?.TitleLeftBtn0?.Visibility.HasValue() == true)
					designerParamList.Add(this._titleBar.TitleLeftBtn0.Visibility);
				if (this._titleBar?.TitleLeftBtn1?.Visibility.HasValue() == true)
					designerParamList.Add(this._titleBar.TitleLeftBtn1.Visibility);
				if (this._titleBar?.TitleRightBtn0?.Visibility.HasValue() == true)
					designerParamList.Add(this._titleBar.TitleRightBtn0.Visibility);
				if (this._titleBar?.TitleRightBtn1?.Visibility.HasValue() == true)
					designerParamList.Add(this._titleBar.TitleRightBtn1.Visibility);
				// Distinct means two buttons that share a formula register only one trigger.
				foreach (var param in designerParamList.Distinct())
				{
					_fc.FormDef.AddTriggerable(new ExternalCondition(new XPathConditional(param), _fc.Instance.GetRoot().GetRef(), SetNavBar));
				}
			}
			return String.Empty;
		}

		private void InitFormEntry()
		{
			// A new entry is created and its id is kept, so later loads take the existing-entry
			// branch.
			if (_entryGuid == default(Guid))
			{
				FormEntry = FormEntry.New(AppConfig.Provider.Id, Model);
				_entryGuid = FormEntry.Id;
				if (AppConfig.User.RememberAnswers)
					_rememberedInstancePath = Model.RememberedInstanceXmlPath;
			}
			else
			{
				// An existing entry that cannot be found makes the method throw, and Load shows
				// the message.
				FormEntry = FormEntry.Get(_entryGuid);
				if (FormEntry == null)
				{
					// try and find a task with this entry id to reset ETag to restart transfer
					// TaskPR.LoadTasks would also try and and resolve this issue with a transfer worker.
					// But this is just to catch the case where the user is right at the front of the app
					// when the tasks are being loaded from the server.
					foreach (var t in Task.GetTasks(true))
					{
						var activities = TaskActivity.GetActivities(t.Id);
						if (!activities.Any(a => a.OutcomeId == _entryGuid)) continue;
						// Only the first task whose activity outcome matches this entry is reset.
						t.ETag = "0";
						t.Update();
						break;
					}
					// The transfer worker is started, if it is not already running, so the missing
					// data can arrive before the next attempt.
					if (!TransferWorker.IsRunning) TransferWorker.Start(null, 3);
					throw new MissingMemberException(T.MissingDataMessage);
				}
				// Copied only on the first load, so a reload keeps the step result held in memory.
				if (!IsLoaded) StepResult = FormEntry.Result;
				IsExistingEntry = true;
			}
			// A form with a printing template needs the template file present, otherwise loading
			// fails the same way as for a missing entry.
			if (Model.HasPrintingTemplate && !AppConfig.FileSystem.FileExists(Model.AppTemplatePath))
			{
				if (!TransferWorker.IsRunning) TransferWorker.Start(null, 3);
				throw new MissingMemberException(T.MissingDataMessage);
			}
			// An entry started more than a month ago restarts its clock. One started 40 days ago
			// gets the current time, and one started 20 days ago keeps its time.
			if (FormEntry.StartTime <= CoreTime.UtcNow.AddMonths(-1))
				FormEntry.StartTime = CoreTime.UtcNow;
		}

		public void AddContextToExceptionData(Exception e)
		{
			// Records "null" for a missing model. Only the first field parameter is added,
			// serialised as JSV.
			e.Data["FormId"] = Model == null ? "null" : Model.Id.ToString();
			e.Data["EntryId"] = _entryGuid.ToString();
			if (_fieldParams != null && _fieldParams.Count > 0)
				e.Data["FieldParams_0"] = _fieldParams.FirstOrDefault()?.ToJsv() ?? string.Empty;
		}

		public FormController FormController => _fc;
		public FormEntry FormEntry { get; private set; }
		public bool ShowPrevious { get; set; } // Used for resizable views on windows
		public bool ShowNext { get; set; } // Used for resizable views on windows
		public bool SkipRefreshView { get; set; } // Used to only redraw layout on orientation change

		public bool ShowPagesTab { get { return _fc != null && _fc.FormDef.Attributes.ContainsKey("pageTabEnabled"); } }
		/// <summary>
		/// The ignoreReqChecks attribute only switches validation off for screens whose status is
		/// Test.
		/// </summary>
		public bool DisableFormValidation { get { return _fc != null && _fc.FormDef.Attributes.ContainsKey("ignoreReqChecks") && Model.Status == ScreenStatus.Test; } }
		/// <summary>
		/// Defaults to 800 when the attribute is missing or cannot be parsed as an integer.
		/// </summary>
		public int ImgResizeTo { get { return _fc == null || !_fc.FormDef.Attributes.ContainsKey("imgResizeTo") ? 800 : _fc.FormDef.Attributes["imgResizeTo"].ParseIntSafe(800); } }

		protected FormStartVView GenerateStartView()
		{
			var view = new FormStartVView();
			view.FormName.Text = Title;
			view.FormVersion.Text = string.Format("{0} {1}", T.Version, Model.VersionNo);
			// Set as a function, so the history box follows the current history mode.
			view.HistoryBox.VisibleFn = l => IsHistoryMode;
			view.CompletedBy.Text = string.Format("{0} {1}", AppConfig.User.FirstName, AppConfig.User.LastName);
			view.StartedAt.Text = FormEntry.StartTimeDisplay();
			view.CompletedAt.Text = FormEntry.CompleteTimeDisplay();
			return view;
		}

		protected FormEndVView GenerateEndView()
		{
			// Forms that do not upload use save wording. The history view hides uploading, and
			// printing needs a template.
			var noUpload = Model?.Config?.NoUpload ?? false;
			var view = new FormEndVView();
			view.EndDescription.Text = IsHistoryViewMode ? T.HistoryViewEndForm : (noUpload ? string.Empty : T.EndForm);
			view.UploadBtn.Text = noUpload ? T.SaveChanges : T.Upload;
			view.UploadBtn.Visible = !IsHistoryViewMode;
			view.UploadBtn.Tapped = () => { UploadWithOptionalNavigation(); };
			view.UploadAndPrintBtn.Text = noUpload ? T.SaveChangesAndPrint : T.UploadAndPrint;
			view.UploadAndPrintBtn.VisibleFn = b => !IsHistoryViewMode && Model.HasPrintingTemplate;
			// The print variant saves the same way and then redirects to the print view for this
			// entry.
			view.UploadAndPrintBtn.Tapped = () => { UploadWithOptionalNavigation(AppView.FormEntryPrint, new object[] { FormEntry.Id }); };
			return view;
		}
		/// <summary>
		/// Load and set form validation page.
		/// Page is an intended design replacement for inappropriate popup dialog for many errors.
		/// </summary>
		protected List<ValidationFail> InvalidFields { get; set; }
		/// <summary>
		/// One row per failure, each with a View button that jumps to the question with
		/// validateOnLanding set, so its message appears again when the question is shown.
		/// </summary>
		protected FormValidationVView GenerateValidationView()
		{
			var view = new FormValidationVView();
			view.Header.Set(bgColor: S.Color_RedBtnBg);
			view.Header.Thumb.Set(icon: SystemIcon.Stop.ToString(), iconTint: "#FFFFFF");
			view.Header.TitleLeft.Set(text: string.Format(T.Errors, InvalidFields != null ? InvalidFields.Count : 0), fontColor: "#FFFFFF", fontStyle: FontStyle.Bold, fontSize: S.FontSize_L);
			view.Header.SubLeft.Set(text: T.ErrorsHint, fontColor: "#FFFFFF");
			view.Header.ResolveExcludeds();
			foreach (var fail in InvalidFields)
			{
				var idx = InvalidFields.IndexOf(fail);
				var listItem = new VButtonListItem();
				listItem.TitleLeft.Set(text: fail.QuestionText, fontStyle: FontStyle.Bold);
				listItem.SubLeft.Set(text: fail.ErrorMessage, fontColor: "#808080", fontSize: S.FontSize_S);
				listItem.Button.Set(text: T.View, fontStyle: FontStyle.Normal, fontColor: "#FFFFFF", size: D.IsTablet ? Size.Large : Size.Medium, bgColor: S.Color_RedBtnBg);
				listItem.Button.Index = idx;
				listItem.Button.Tapped = () => {
					// Re-checked when tapped, because a later validation may have replaced the
					// list with a shorter one.
					if (InvalidFields != null && InvalidFields.Count > idx)
					{
						FormIndex index = InvalidFields[idx].Index;
						JumpTo(index, true, TransitionAnimation.Left);
					}
				};
				listItem.ResolveExcludeds();
				view.InvalidList.Add(listItem);
			}
			return view;
		}
		/// <summary>
		/// Presenters for the page on screen. ResetWidgets disposes them and starts a new list each
		/// time a view is built.
		/// </summary>
		public List<IFormWidgetPresenter> CurrentWidgets { get; set; }

		protected FormWidgetHostVView GenerateFormPageView()
		{
			// The header shows the group path and a delete-repeat button. The language picker
			// appears only with more than one translation and a web form. Picking another
			// translation reloads the form so its texts are rebuilt.
			var groupHeader = GetGroupHeaderText();
			var view = new FormWidgetHostVView();
			view.Header.Title.Set(text: groupHeader, visible: (groupHeader.Length > 0));
			view.Header.DeleteRepeatBtn.Set(bgColor: S.Color_RedBtnBg, visibleFn: GetDeleteRepeatVisible, tapped: ShowDeleteRepeatDialog);
			view.Header.LanguagePicker.SelectedIndex = T.GetTranslationNames().IndexOf(AppConfig.Settings.CurrentTranslation);
			view.Header.LanguagePicker.VisibleFn = (v) => T.GetTranslationNames().Count > 1 && AppConfig.WebForm != null;
			view.Header.LanguagePicker.ItemsFn = v => {
				var items = new List<VPickerItem>();
				int idx = 0;
				foreach (var name in T.GetTranslationNames())
					items.Add(new VPickerItem() { Selected = (name == AppConfig.Settings.CurrentTranslation), Index = idx++, Text = name });
				return items;
			};
			view.Header.LanguagePicker.SelectionChanged = (idx, sel) => {
				if (sel > -1 && sel != T.GetLanguageIndex())
				{
					T.SetTranslation(sel);
					Reload(false, false);
				}
			};
			// The top corners are rounded on the first visible element, the header or else the
			// first widget. With a pages tab above the content, nothing is rounded.
			var cornerRadius = ShowPagesTab ? CornerRadius.None : S.CornersTop;
			view.Header.Visible = view.Header.Title.Visible || view.Header.DeleteRepeatBtn.Visible;
			if (view.Header.Visible)
			{
				// The header takes its label style and background from the last group.
				var section = FormController.LastGroup;
				view.Header.Title.ApplyDesignStyle(section.LabelStyle);
				view.Header.BgColor = section.BgColor;
				view.Header.CornerRadius = cornerRadius;
				cornerRadius = null;
			}
			foreach (var widget in CurrentWidgets)
			{
				var widgetView = widget.GetVWidget();
				if (cornerRadius != null)
				{
					widgetView.HeaderLayout.CornerRadius = widgetView.CornerRadius = cornerRadius;
					cornerRadius = null;
				}
				view.Widgets.Add(widgetView);
			}
			return view;
		}

		/// <summary>
		/// The repeated group should have either EITHER a delete repeat button or a new repeat range field but we return true from
		/// here if no repeat button or new repeat range trumps it. The idea is to get the app out of a sticky situation if there is no
		/// delete repeat button but a new repeat range exists, presumably it would have if this returns true.
		/// </summary>
		/// <returns></returns>
		public bool GetDeleteRepeatVisible(VVisualElement element = null)
		{
			// Hidden for read-only forms or indexes and for groups that forbid deletion. Otherwise
			// it is shown only on repeatable group pages that are above their minimum.
			if (IsReadOnlyMode || _fc.IsIndexReadonly(_fc.FormIndex)) return false;
			if (_fc.LastRepeatGroup != null && _fc.LastRepeatGroup.FormElement is GroupDef formGroupDef)
				if (formGroupDef.DontAllowRepeatDelete) return false;
			// Only show delete button on repeating groups that exceed the minimum number of repeats, if any
			return (FormController.CurrentPageIsRepeatableGroup && HasExceededMinimumRepeats());
		}

		public string GetGroupHeaderText()
		{
			// Inside tables, the stack is enumerated from the top, and reversing it puts the
			// outermost table first. After pushing tables A, B and C, the header reads "A > B".
			if (CurrentTableStack.Any())
				return string.Join(" > ", CurrentTableStack.Reverse().Take(2).Select(t => t.Caption).ToArray());
			var groups = new StringBuilder(string.Empty);
			foreach (var group in _fc.GetGroupsForCurrentIndex())
			{
				// Multiplicity starts at zero, so the second repeat (multiplicity 1) is shown as
				// "#2".
				int mult = group.Multiplicity + 1;
				string txt = group.LongText;
				if (txt.HasValue())
				{
					groups.Append(txt);
					if (group.HasRepeats && mult > 0) groups.Append(" #" + mult);
					groups.Append(" > ");
				}
				// Stops after the current page's group, so the groups nested inside it are left
				// out.
				if (FormController.CurrentPage != null && group.FormElement.TextID == FormController.CurrentPage.TextID)
				{
					break;
				}
			}
			// Removes the trailing " > ". For example, "Site > Room #2 > " becomes "Site > Room
			// #2".
			if (groups.Length > 0) return groups.ToString().Substring(0, groups.Length - 3);
			return string.Empty;
		}

		#region Optional step results
		public FormStepResult StepResult { get; set; }
		#endregion

		public void JumpTo(string dataname, bool createNewRepeat)
		{
			// Navigation tokens starting with ':' run at once on the calling thread. Data names go
			// through the worker with the busy indicator shown.
			if (dataname?.StartsWith(":") ?? false)
			{
				// Navigation strings such as ":prev:"
				try
				{
					JumpToDataName(dataname, createNewRepeat);
				}
				catch (Exception e)
				{
					ShowCriticalError(e.Message.StripSynotecMentions(), e);
				}
				return;
			}
			SetBusy(true, T.Loading);
			BgWorker.RunWhenNotBusy(() =>
			{
				try
				{
					JumpToDataName(dataname, createNewRepeat);
				}
				catch (Exception e)
				{
					ShowCriticalError(e.Message.StripSynotecMentions(), e);
				}
				finally
				{
					SetBusy(false);
				}
			});
		}

		private void JumpToDataName(string dataname, bool createNewRepeat)
		{
			// Pages that validate only at the end of the form are saved without constraint checks.
			var validateAnswers = (_fc.CurrentPage == null || _fc.CurrentPage.ValidationMode != ValidationMode.EndOfForm);
			var originalIndex = _fc.FormIndex;
			// The innermost table is popped first. Branches that stay inside the table push it
			// back.
			CurrentTableStack.PopSafe(out var lastTable);
			int evt;
			// ":prev:" does not save here. MovePrevious saves the page itself.
			if (dataname == ":prev:")
			{
				if (_fc?.CurrentPage?.FormElement?.IsTableWidget == true)
					CurrentTableStack.PushSafe(lastTable); // no nav, push it back
				MovePrevious();
				return;
			}
			// Every other target saves first. On failure the message has already been shown and
			// the user stays on the page.
			if (!SaveAnswersForCurrentScreen(validateAnswers))
				return; // handles validation or other save errors
			if (string.IsNullOrEmpty(dataname) || dataname == ":start:")
			{
				CurrentTableStack.Clear();
				JumpTo(FormIndex.CreateBeginningOfFormIndex(), false, TransitionAnimation.Left);
				return;
			}
			if (dataname == ":end:")
			{
				CurrentTableStack.Clear();
				JumpTo(FormIndex.CreateEndOfFormIndex(), false, TransitionAnimation.Right);
				return;
			}
			// Inside a table, ":next:" becomes ":repnext:" unless the table is on its last row.
			// With RowCount 3, RowIdx 1 moves to the next row, while RowIdx 2 or no table at all
			// falls through to MoveNext.
			if (dataname == ":next:")
			{
				if (lastTable?.RowCount - 1 != lastTable?.RowIdx && lastTable?.RowIdx != -1)
				{
					CurrentTableStack.PushSafe(lastTable);
					dataname = ":repnext:";
				}
				else
				{
					MoveNext();
					return;
				}
			}
			// Steps forward to the next repeat juncture or next-repeat event. Below the minimum, a
			// repeat has already been added and the form moves into it. With no limit, ":repnew:"
			// adds a repeat and ":repnext:" asks the user. At the maximum, the form returns to the
			// starting index.
			if (dataname == ":repnew:" || dataname == ":repnext:")
			{
				CurrentTableStack.PushSafe(lastTable);
				while ((evt = _fc.StepToNextEvent(true)) != FormController.FORM_END)
				{
					if (evt == FormController.REPEAT_JUNCTURE)
					{
						// Only show popup at end of loop control if we've hit this end, otherwise just move to next screen
						var hitLimit = HandleRepeatMinMax(true);
						if (hitLimit == RepeatMinMaxResult.NewRepeat)
						{
							MoveNext();
							return;
						}
						else if (hitLimit == RepeatMinMaxResult.None)
						{
							if (dataname == ":repnew:") // intentional new repeat
							{
								NewRepeat();
								MoveNext();
								return;
							}
							// At the end of a repeat so pop up dialog, default action is probably new repeat
							// because they are sticking with repeats, so they must have pressed next on the
							// last actual repeat so go back there before popping up dialog
							ShowRepeatDialog(originalIndex);
							return;
						}
						else if (hitLimit == RepeatMinMaxResult.HitLimit)
						{
							JumpTo(originalIndex, false, TransitionAnimation.Fade);
						}
						return;
					}
					else if (dataname == ":repnext:" && evt == FormController.REPEAT_JUNCTURE_NEXT)
					{
						if (lastTable != null) lastTable.RowIdx++;
						MoveNext();
						return;
					}
				}
				// Reaching the end of the form without a juncture returns to where the navigation
				// started.
				JumpTo(originalIndex, false, TransitionAnimation.Fade);
				return;
			}
			// Walks backwards while still in the same repeat group (same TextID). The first change
			// of repeat index is the previous instance, so it jumps there and decrements the row.
			// Leaving the group returns to the start index, and reaching the form start moves
			// next.
			if (dataname == ":repprev:")
			{
				CurrentTableStack.PushSafe(lastTable);
				if (_fc.Event != FormController.FORM_START)
				{
					var loopback = _fc.LastRepeatGroup;
					if (loopback == null) return;
					int type = _fc.StepToPreviousEvent();
					while (type != FormController.FORM_START)
					{
						var last = _fc.LastRepeatGroup;
						if (last == null || last.TextID != loopback.TextID)
						{
							JumpTo(originalIndex, false, TransitionAnimation.Fade);
							return;
						}
						if (!last.FormIndex.Equals(loopback.FormIndex))
						{
							if (lastTable != null) lastTable.RowIdx--;
							JumpTo(_fc.FormIndex, false, TransitionAnimation.Left);
							return;
						}
						loopback = last;
						type = _fc.StepToPreviousEvent();
					}
					MoveNext();
					return;
				}
				JumpTo(originalIndex, false, TransitionAnimation.Fade);
				return;
			}
			// Arriving here means we are navigating by DataName, not :repnew: or other special case
			if (_fc?.CurrentPage?.FormElement?.IsTableWidget == true)
			{
				if (CurrentTableStack.Count == 1) CurrentTableStack.PopSafe(out lastTable);
				if (_fc?.CurrentTopLevelPage?.DataName == dataname && lastTable != null)
				{
					_lastTableRowIdx = lastTable.RowIndexOnPage;
					JumpTo(lastTable.Widget, false, TransitionAnimation.Left);
					return;
				}
			}
			// Scans from the form's beginning for the first caption whose data name matches the
			// target.
			CurrentTableStack.Clear();
			_fc.JumpToIndex(FormIndex.CreateBeginningOfFormIndex());
			var done = false;
			var createRepeats = false;
			while (!done && (evt = _fc.StepToNextEvent(true)) != FormController.FORM_END)
			{
				var prompt = _fc.CaptionPrompt;
				if (prompt != null && prompt.DataName == dataname)
				{
					done = true;
					if (evt == FormController.QUESTION_PROMPT)
					{
						// A matching question lands on its whole page, not on the single question.
						_fc.JumpToIndex(_fc.CurrentPage.FormIndex);
						break;
					}
					if (evt == FormController.REPEAT_JUNCTURE)
					{
						var hitLimit = HandleRepeatMinMax(true);
						if (hitLimit == RepeatMinMaxResult.NewRepeat)
						{
							MoveNext();
							return;
						}
						if (hitLimit == RepeatMinMaxResult.None)
						{
							NewRepeat();
							MoveNext();
							return;
						}
						if (hitLimit == RepeatMinMaxResult.HitLimit) MovePrevious();
						return;
					}
					if (evt == FormController.REPEAT_JUNCTURE_NEXT)
					{
						if (!createNewRepeat)
						{
							MoveNext();
							return;
						}
						// With createNewRepeat set, the scan goes on past the existing repeats.
						// The matching repeat juncture later adds a new one.
						createRepeats = true;
					}
					if (createRepeats) done = false;
				}
			}
			// A name that is never found leaves the form where it was, and the page is redrawn.
			if (!done) _fc.JumpToIndex(originalIndex);
			RefreshCurrentView(TransitionAnimation.Fade);
		}

		/// <summary>
		/// Row position on the table widget to scroll back to. A value of -1 means none.
		/// SetCurrentView clamps it to the rows that exist.
		/// </summary>
		private int _lastTableRowIdx = -1;
		/// <summary>
		/// Tables entered from table widgets, with the innermost on top. While it holds any table,
		/// Next is hidden, Previous returns to the table widget and repeat junctures redraw the
		/// same screen.
		/// </summary>
		public Stack<TableInfo> CurrentTableStack { get; set; } = new Stack<TableInfo>();

		public void JumpTo(FormIndex index, bool validateOnLanding, TransitionAnimation animation)
		{
			try
			{
				// An index that resolves to a single question is moved to its page, and that
				// question's TextID is kept so SetCurrentView scrolls to it.
				if (_fc.JumpToIndex(index) == FormController.QUESTION_PROMPT)
				{
					// Form Beginning for some reason resolves to first question in a group, force it to caption
					ScrollToTextID = _fc.CaptionPrompt.TextID;
					_fc.JumpToIndex(_fc.CurrentPage.FormIndex);
				}
				RefreshCurrentView(animation);
				// Saving again with constraint checks shows the question's error message once the
				// user has landed on it.
				if (validateOnLanding) SaveAnswersForCurrentScreen(true);
			}
			catch (Exception e)
			{
				ShowCriticalError(e.Message.StripSynotecMentions(), e);
			}

		}

		public void JumpToTable(TableInfo info, TransitionAnimation animation)
		{
			try
			{
				CurrentTableStack.PushSafe(info);
				// Kept so the form can return here when the table is already at its repeat limit.
				var startIdx = _fc.FormIndex; // saves index to return to out of unnecessary repeats
				var eTest = _fc.JumpToIndex(info.TableStart); // starts the newRepeatSequence
				var done = false;
				var rowNo = 0;
				while (!done && eTest != FormController.FORM_END)
				{
					if (eTest == FormController.REPEAT_JUNCTURE)
					{
						var hitLimit = HandleRepeatMinMax(true);
						if (hitLimit == RepeatMinMaxResult.NewRepeat) done = true;
						else if (hitLimit == RepeatMinMaxResult.None)
						{
							NewRepeat();
							done = true;
						}
						else if (hitLimit == RepeatMinMaxResult.HitLimit)
						{
							ShowAlert(T.RepeatLimitHit);
							_fc.JumpToIndex(startIdx);
							return;
						}
					}
					// Counts next-repeat events from zero. For RowIdx 2, the third one ends the
					// loop. The step on the next line still runs once more, so the view opens on
					// the first event inside that row.
					if (eTest == FormController.REPEAT_JUNCTURE_NEXT && info.RowIdx == rowNo++) done = true;
					eTest = _fc.StepToNextEvent(true);
				}
				RefreshCurrentView(animation);
			}
			catch (Exception e)
			{
				ShowCriticalError(e.Message.StripSynotecMentions(), e);
			}
		}

		public void NewRepeat()
		{
			if (CurrentTableStack.Any())
				CurrentTableStack.Peek().RowIdx = _fc.LastRepeatCount;
			_fc.NewRepeat();
		}

		public List<List<string>> GetRowsForTable(FormIndex tableIdx, int maxCols, bool isGallery = false)
		{
			// For a repeat group as a Table widget.
			// Retrieve query views from our formController from here, rather than saving memo
			var start = _fc.FormIndex;
			// Moves the shared index, and every return path jumps back to start.
			var eTest = _fc.JumpToIndex(tableIdx); // starts the newRepeatSequence
			var rows = new List<List<string>>();
			// An irrelevant table, or one that opens on a repeat juncture because it has no
			// repeats, gives no rows.
			if ((!_fc.IsIndexRelevant(tableIdx)) || eTest == FormController.REPEAT_JUNCTURE)
			{
				_fc.JumpToIndex(start);
				return rows;
			}
			while ((eTest = _fc.StepToNextEvent(true)) != FormController.REPEAT_JUNCTURE && eTest != FormController.FORM_END)
			{
				var entry = _fc.CaptionPrompt;
				// Gallery Note: The first two QuestionPrompts are image and caption widgets.
				if (eTest == FormController.QUESTIONS_IN_RANGE && entry.IsPage)
				{
					var row = new List<string>();
					var subEntries = _fc.GetQuestionPrompts();
					if (subEntries != null)
					{
						// See note above about Caption being first entry in GalleryWidgetPR, we don't need it for SQL data writes
						if (entry.IsGalleryWidget)
						{
							var captionPrompt = subEntries.FirstOrDefault(p => p.ControlType == WidgetType.Image && $"{p.AppearanceHint}".FastEqualsIgnoreCase("gallery"));
							if (captionPrompt != null) row.Add(captionPrompt?.AnswerText ?? string.Empty);
						}
						for (int i = 0; i < subEntries.Length; i++)
						{
							var subEntry = subEntries[i];
							// The gallery image column is skipped here because it was already
							// added first.
							if (subEntry.ControlType == WidgetType.Image && $"{subEntry.AppearanceHint}".FastEqualsIgnoreCase("gallery")) continue;
							// With maxCols 3, the row stops after three cells.
							if (maxCols <= row.Count) break;
							var check = isGallery ? GalleryWidgetPR.IsDisplayColumn(subEntry.FormElement as QuestionDef) : TableSectionWidgetPR.IsDisplayColumn(subEntry.FormElement as QuestionDef);
							if (!check) continue;
							// A cell whose answer fails with a null reference or an XPath error
							// becomes an empty string instead of dropping the row.
							try { row.Add(subEntry.AnswerText ?? string.Empty); }
							catch (Exception e) when (e is NullReferenceException || e is XPathException) { row.Add(string.Empty); }
						}
						if (row.Count > 0) rows.Add(row);
					}
				}
			}
			_fc.JumpToIndex(start);
			return rows;
		}

		public void GeocodeAddress(string addressText, Action<string> resultHandler)
		{
			SetBusy(true, T.FindAddressCoords);
			AppConfig.Geo.Geocode(
				// async context so use dispatcher to UI thread for toast
				Context,
				addressText,
				r =>
				{
					SetBusy(false);
					// Uses the first result as "lat lon" separated by a space. With no result, an
					// alert is shown and the handler receives null. The handler is called in both
					// cases.
					var coords = r != null && r.Count > 0 ? r[0].ToLatLonString(' ') : null;
					if (coords == null) ShowAlert(T.FindAddressCoordsFail);

					resultHandler.Invoke(coords);
				});
		}

		public void SaveAndExit()
		{
			var noUpload = Model.Config.NoUpload;
			// Forms that do not upload are saved as complete, with constraint checks. Others are
			// saved as drafts.
			if (SaveDataToDisk(noUpload)) SetExit();
		}

		public void NoSaveAndExit()
		{
			// History edits, and uploading forms without disableNoSaveConfirm, ask for
			// confirmation first.
			if (IsHistoryEditMode || (!Model.Config.NoUpload && FormEntry != null && !_fc.FormDef.GetAttributeValueBool("disableNoSaveConfirm")))
			{
				ShowConfirmNoSaveDialog();
				return;
			}
			// Only a new entry is deleted. An existing entry keeps its last saved state.
			if (FormEntry != null && !IsExistingEntry) FormEntry.Delete(true);
			SetExit();
		}

		public void Exit()
		{
			SetExit();
		}

		public void CompleteAndUpload(AppView? nextView = null, object[] parameters = null)
		{
			SetBusy(true, T.Loading);
			try
			{
				// If SaveAnswerForWidget returns False, constraint alert already shown & ui updated
				if (!SaveAnswersForCurrentScreen(true))
					return;

				// Final Form Validation
				var stepWidget = FindQuestionVMOfType<StepWidgetPR>();
				// While a step widget is on its current step, validation stops before the last
				// widget on this page.
				List<ValidationFail> fails = ValidateForm(stepWidget != null && stepWidget.IsCurrentStep ? this.CurrentWidgets.Last().Model.FormIndex : null);
				if (fails.Count > 0)
				{
					InvalidFields = fails;
					// Widgets are disposed before the validation page replaces the form page.
					ResetWidgets();
					SetCurrentView(GenerateValidationView(), TransitionAnimation.Fade);
					return;
				}
				UploadWithOptionalNavigation(nextView, parameters);
			}
			finally
			{
				// Busy is cleared on every path, including the early returns.
				SetBusy(false);
			}
		}

		public void MoveNext()
		{
			var widget = FindWaitingWidget();
			// Ignored while a widget waits for a camera, picker or similar result.
			if (widget != null && widget.IsWaitingForData) return;
			SetBusy(true, T.Loading);
			BgWorker.RunWhenNotBusy(() =>
			{
				try
				{
					MoveNextInternal();
				}
				catch (XPathException e)
				{
					// XPath errors are logged and shown cut to 100 characters. Other exceptions
					// are not caught here.
					AppConfig.Logger.Error(e, null, false, "MoveNext");
					var error = e.Message.Substring(0, Math.Min(e.Message.Length, 100));
					ShowCriticalError(error, null);
				}
				finally
				{
					SetBusy(false);
				}
			});
		}

		private void MoveNextInternal()
		{
			// Save Result from current screen, there should only ever be one IAnswerData object.
			if (CurrentPromptIsQuestion)
			{
				// Question pages are saved with constraint checks, unless the page validates only
				// at the end of the form.
				var evaluateConstraints = (_fc.CurrentPage == null || _fc.CurrentPage.ValidationMode != ValidationMode.EndOfForm);
				if (!SaveAnswersForCurrentScreen(evaluateConstraints))
				{
					return; // constraint alert already shown & ui updated
				}
				var stepWidget = this.FindQuestionVMOfType<StepWidgetPR>();
				// On its current step, a step widget goes straight to the end view, which runs
				// validation. The controller is advanced only after that view is built.
				if (stepWidget != null && stepWidget.IsCurrentStep)
				{
					var vLayout1 = CreateView(FormController.FORM_END);
					if (vLayout1 != null)
					{
						SetCurrentView(vLayout1, TransitionAnimation.Right);
						_fc.StepToNextEvent(true);
					}
					return;
				}
			}

			if (_fc.Event != FormController.FORM_END)
			{
				int jumpEvent = -1;
				var currentPage = _fc.CurrentPage;
				while (jumpEvent != FormController.FORM_END)
				{
					jumpEvent = _fc.StepToNextEvent(true);
					switch (jumpEvent)
					{
						case FormController.FORM_END:
							{
								var vLayout2 = CreateView(jumpEvent);
								if (vLayout2 != null) SetCurrentView(vLayout2, TransitionAnimation.Right);
							}
							return;

						case FormController.QUESTION_PROMPT:
							// repeating group headers don't return a widget view.
							// Yet assuming that we are just past a repeat juncture. i.e. EXIT REPEAT
							if (currentPage != null && _fc.CurrentPage != null && currentPage.TextID == _fc.CurrentPage.TextID)
								continue;
							var vLayout3 = CreateView(jumpEvent);
							if (vLayout3 != null)
							{
								SetCurrentView(vLayout3, TransitionAnimation.Right);
							}
							return;

						case FormController.REPEAT_JUNCTURE:
							if (CurrentTableStack.Any()) return; // RowIdx was already incremented, so display this screen again.
							// Below the minimum, a repeat has already been added, and at the
							// maximum the form moves on. Either way MoveNext runs again. With
							// repeatMin 2 and one repeat, a second repeat is added and entered.
							var hitLimit = HandleRepeatMinMax();
							if (hitLimit != RepeatMinMaxResult.None)
							{
								MoveNext();
								return;
							}
							ShowRepeatDialog();
							return;

						case FormController.QUESTIONS_IN_RANGE:
							// If this group has "N/A" marked as Forbidden then no Questions will be viewable
							// The groups text needs to be moved to a label.
							if (!_fc.IndexIsInFieldList || _fc.GetQuestionPrompts().Length == 0) continue;
							var vLayout4 = CreateView(jumpEvent);
							if (vLayout4 != null)
							{
								SetCurrentView(vLayout4, TransitionAnimation.Right);
							}
							return;

						case Constants.EVENT_REPEAT_JUNCTURE:
							AppConfig.Logger.Debug("repeat juncture: " + _fc.FormIndex.GetReference()?.ToString(), "MoveNextInternal");
							continue;

						case FormController.REPEAT_JUNCTURE_NEXT:
							continue;

						default:
							AppConfig.Logger.Error("Unknown EVENT type: " + jumpEvent, null, false, "MoveNextInternal");
							continue;
					}
				}
			}
		}

		/// <summary>
		/// Informs that the current group exceeds its minimum repeats as a repeat dialog or alert can apply.
		/// </summary>
		public bool HasExceededMinimumRepeats()
		{
			// With no minimum (missing, zero or unparsable), repeats can always be deleted.
			// Otherwise the count must be strictly greater: with a minimum of 2, three repeats
			// gives true and two gives false.
			var lastGroup = _fc.LastRepeatGroup;
			if (lastGroup == null) return false;
			var groupDef = lastGroup.FormElement as GroupDef;
			if (groupDef == null) return false;
			var minRepeats = 0;
			if (groupDef.Attributes.ContainsKey("repeatMin")) int.TryParse(groupDef.Attributes["repeatMin"], out minRepeats);
			return minRepeats == 0 || (_fc.LastRepeatGroupRepeatCount > minRepeats);
		}

		/// <summary>
		/// NewRepeat means a repeat was added because the count was below the minimum. HitLimit
		/// means the count is at or over the maximum. None leaves the choice to the user.
		/// </summary>
		enum RepeatMinMaxResult { NewRepeat, HitLimit, None };

		private RepeatMinMaxResult HandleRepeatMinMax(bool showMaxAlert = false)
		{
			// Expects the current index to be a group at a repeat juncture. Zero, missing or
			// unparsable limits count as unset.
			var groupDef = _fc.FormDef.GetChild(_fc.FormIndex) as GroupDef;
			int minRepeats = 0;
			int maxRepeats = 0;
			// Min and Max could be dynamic calculations
			if (groupDef.Attributes.ContainsKey("repeatMin")) int.TryParse(groupDef.Attributes["repeatMin"], out minRepeats);
			if (groupDef.Attributes.ContainsKey("repeatMax")) int.TryParse(groupDef.Attributes["repeatMax"], out maxRepeats);
			// With min 1 and max 3, a count of 0 adds a repeat, a count of 3 hits the limit and a
			// count of 1 returns None.
			if (_fc.LastRepeatCount < minRepeats && minRepeats != 0)
			{
				NewRepeat();
				return RepeatMinMaxResult.NewRepeat;
			}
			if (_fc.LastRepeatCount >= maxRepeats && maxRepeats != 0)
			{
				if (showMaxAlert) ShowInfoMessage(T.RepeatLimitHit, 3000);
				return RepeatMinMaxResult.HitLimit;
			}
			return RepeatMinMaxResult.None;
		}

		public void MovePrevious()
		{
			// Save Result from current screen, there should only ever be one IAnswerData object, maybe up to three if no ViewModel for XForm forced screen is joined to widget (Titles and Group keyword screens)
			var widget = FindWaitingWidget();
			if (widget != null && widget.IsWaitingForData) return;
			SetBusy(true, T.Loading);
			BgWorker.RunWhenNotBusy(() =>
			{
				try
				{
					MovePreviousInternal();
				}
				catch (XPathException e)
				{
					AppConfig.Logger.Error(e, null, false, "MovePrevious");
					string error = e.Message.Substring(0, Math.Min(e.Message.Length, 100));
					ShowCriticalError(error, null);
				}
				finally
				{
					SetBusy(false);
				}
			});
		}

		public void MovePreviousInternal()
		{
			if (CurrentPromptIsQuestion)
			{
				// Outside tables the save runs without constraint checks, so going back is never
				// blocked. Inside a table it validates, and a failure keeps the user on the page.
				var hasSaved = SaveAnswersForCurrentScreen(CurrentTableStack.Any());
				if (CurrentTableStack.Any() && !hasSaved) return;
			}
			// Leaving a table row returns to the table widget and remembers the row, so the list
			// scrolls back to it.
			if (CurrentTableStack.PopSafe(out var tableInfo))
			{
				_lastTableRowIdx = tableInfo.RowIndexOnPage;
				JumpTo(tableInfo.Widget, false, TransitionAnimation.Left);
				return;
			}
			var index = _fc.CurrentPage?.FormIndex;
			if (_fc.Event == FormController.FORM_START) return;
			// Steps back to the form start, a question, or a displayable group page that is not
			// the current page and is not a table or gallery widget.
			var et = _fc.StepToPreviousEvent();
			while (et != FormController.FORM_START
				&& (et != FormController.QUESTION_PROMPT
					&& (et != FormController.QUESTIONS_IN_RANGE
						|| _fc.FormIndex.Equals(index) // ignore repeat pages or Tables & Gallery widget
						|| _fc.CaptionPrompt.FormElement.IsTableWidget
						|| _fc.CaptionPrompt.FormElement.IsGalleryWidget
						|| !_fc.IndexIsInFieldList || _fc.GetQuestionPrompts().Length == 0)
						)
				)
			{ et = _fc.StepToPreviousEvent(); }
			var vLayout = CreateView(et);
			if (vLayout != null)
				SetCurrentView(vLayout, TransitionAnimation.Left);
		}

		private void UploadWithOptionalNavigation(AppView? nextView = null, object[] parameters = null)
		{
			AppConfig.Logger.Debug(nextView.HasValue ? $"Completing Form and Navigating to {nextView}" : "Completing Form", "UploadWithOptionalNavigation");
			// Send Merge or Update to Save Results and Send Message to Transfer Service
			if (SaveDataToDisk(true))
			{
				if (nextView != null)
					AppConfig.Navigation.SetRedirectOnPop(nextView.Value, parameters);
				SetExit();
			}
		}

		private bool CurrentPromptIsQuestion { get { return _fc.Event.In(FormController.QUESTION_PROMPT, FormController.QUESTIONS_IN_RANGE); } }

		public void SetPagesTab()
		{
			// Rebuilds every tab from scratch by walking the whole form, then restores the
			// original index.
			var originalIndex = _fc.FormIndex;
			var currentPage = _fc.CurrentTopLevelPage?.DataName;
			var tabs = Page.PagesTab;
			foreach (var tab in tabs) tab.Detach();
			tabs.Clear();
			var fontStyle = _fc.FormDef.FromJsonAttribute("pageTabStyle", new ScreenDesignFontStyle() { Color = "#FFFFFF" });
			string selectedColor = S.Color_DefaultBtnBg;
			if (_fc.FormDef.Attributes.ContainsKey("pageTabSelBg")) selectedColor = _fc.FormDef.Attributes["pageTabSelBg"];
			var unselectedColor = S.Color_UnSelectedBg;
			// Not a used scenario, or needed since there is a color picker within the tab menu. As simple as background color documentation would be.
			if (_fc.FormDef.Attributes.ContainsKey("pageTabBg")) unselectedColor = _fc.FormDef.Attributes["pageTabBg"];
			_fc.JumpToIndex(FormIndex.CreateBeginningOfFormIndex());
			int evt = _fc.StepToNextEvent(true);
			while (evt != FormController.FORM_END)
			{
				// Table and gallery widgets get no tab. They are reached through their widget.
				if (_fc.CaptionPrompt.FormElement.IsTableWidget || _fc.CaptionPrompt.FormElement.IsGalleryWidget)
				{
					evt = _fc.StepToNextEvent(true);
					continue;
				}
				var dataname = string.Empty;
				if (_fc.CaptionPrompt != null) dataname = _fc.CaptionPrompt.DataName;

				if ((evt == FormController.QUESTIONS_IN_RANGE && _fc.IndexIsInFieldList) || evt == FormController.REPEAT_JUNCTURE || evt == FormController.REPEAT_JUNCTURE_NEXT)
				{
					var el = _fc.FormDef.Instance.GetElementForDataName(dataname);
					// Registering as an observer makes a later relevance change rebuild the tabs.
					el?.RegisterStateObserver(this);
					// e.g. table field question.
					if (el != null && !el.IsRelevant())
					{
						// Irrelevant groups are stepped over whole, so the groups nested inside
						// them get no tabs either.
						if (evt == FormController.QUESTIONS_IN_RANGE)
							evt = _fc.StepOverGroup();
						else
							evt = _fc.StepToNextEvent(true);
						continue;
					}
					var txt = _fc.CaptionPrompt.QuestionText;
					if (string.IsNullOrEmpty(txt)) txt = dataname;
					var existing = tabs.FirstOrDefault(p => p.Data == dataname);
					if (existing == null)
					{
						var tab = new VTabButton()
						{
							Index = 1,
							Text = txt,
							BgColor = currentPage == dataname ? selectedColor : unselectedColor,
							Data = dataname,
							Tapped = () => JumpTo(dataname, false),
							IsSelected = (currentPage == dataname),
							Flex = { Grow = 1 }
						};
						tab.ApplyDesignStyle(fontStyle);
						tab.CornerRadius.BottomLeft = 0;
						tab.CornerRadius.BottomRight = 0;
						tabs.Add(tab);
					}
					else if (evt == FormController.REPEAT_JUNCTURE_NEXT)
					{
						// the question will be descriptive enough, but we need some way of notifying which was the actual starting repeated group.
						existing.Index++;
						existing.Text = txt + " [" + existing.Index + "]";
					}
					if (evt == FormController.QUESTIONS_IN_RANGE)
						evt = _fc.StepOverGroup();
					else
						evt = _fc.StepToNextEvent(true);
				}
				else
					evt = _fc.StepToNextEvent(true);
			}
			// Six tabs fit per screen on tablets and four on phones, capped at the tab count. A
			// phone with two tabs shows two.
			tabs.TabsPerScreen = D.IsTablet ? 6 : 4;
			if (tabs.TabsPerScreen > tabs.Count) tabs.TabsPerScreen = tabs.Count;
			// When no tab matches the current page, the first tab is highlighted at the form's
			// beginning and the last tab otherwise.
			if (tabs.Count > 0 && !tabs.Any(b => b.BgColor == selectedColor) && !string.IsNullOrEmpty(currentPage))
			{
				if (originalIndex.IsBeginningOfFormIndex())
					tabs.First().BgColor = selectedColor;
				else
					tabs.Last().BgColor = selectedColor;
			}
			Page.TabScroller.UpdateUI(false);
			Page.TabScroller.ScrollTo(tabs.FirstOrDefault(t => t.IsSelected));
			_fc.JumpToIndex(originalIndex);
		}

		/// <summary>
		/// Left empty. Only tree element notifications are handled.
		/// </summary>
		public void FormElementStateChanged(FormElementBase question, FormElementStateChange changeFlag)
		{
		}
		public void FormElementStateChanged(TreeElement question, FormElementStateChange changeFlag)
		{
			// this won't be called again if the widget is replaced by new :_:_: prefix as object identity is lost.
			// We need to adjust state machine design to correctly union question or widget statuses
			if (changeFlag != FormElementStateChange.Relevant) return;
			SetPagesTab(); // Topic level group was made or forbidden and relevancy already calculated, no RelevantElementID use needed (Register the handler with id of current page).
		}

		public void HandleInteraction(ScreenDesignInteraction interaction, FormIndex index, Action<string> saveInteractionResult = null, int delayMilliseconds = -1)
		{
			// Without a delay, the interaction runs when the worker is free. A delayed one is
			// scheduled and then re-enters here with no delay.
			if (delayMilliseconds <= 0)
			{
				BgWorker.RunWhenNotBusy(() => HandleInteractionInternal(interaction, index, saveInteractionResult));
				return;
			}
			BgWorker.Schedule(delayMilliseconds, () => HandleInteraction(interaction, index, saveInteractionResult));
		}

		protected bool HandleInteractionInternal(ScreenDesignInteraction interaction, FormIndex index, Action<string> saveInteractionResult, bool isFormInteractionOnly = false)
		{
			try
			{
				if (interaction.InteractionType == InteractionType.JumpPage)
				{
					var screenId = interaction.InteractScreen;
					var createNewRepeat = false;
					// For jumps, a boolean InteractValue asks for a new repeat. History view
					// ignores it and never creates repeats.
					if (!IsHistoryViewMode && interaction.InteractValue != null)
						bool.TryParse(interaction.InteractValue, out createNewRepeat);
					saveInteractionResult?.Invoke(null);
					JumpTo(screenId, createNewRepeat);
				}
				else if (interaction.InteractionType == InteractionType.UploadForm)
				{
					saveInteractionResult?.Invoke(null);
					CompleteAndUpload();
				}
				else if (interaction.InteractionType == InteractionType.UploadAndPrintForm)
				{
					if (FormEntry.FormScreen.HasPrintingTemplate)
					{
						CompleteAndUpload(AppView.FormEntryPrint, new object[] { FormEntry.Id });
						return true;
					}
					CompleteAndUpload();
					ShowAlert(T.CantPrintNoHtmlTemplate);
				}
				else if (interaction.InteractionType == InteractionType.ExitSave)
				{
					saveInteractionResult?.Invoke(null);
					SaveAndExit();
				}
				else if (interaction.InteractionType == InteractionType.ExitNoSave)
				{
					saveInteractionResult?.Invoke(null);
					NoSaveAndExit();
				}
				else if (interaction.InteractionType == InteractionType.SaveNoExit)
				{
					saveInteractionResult?.Invoke(null);
					// After a successful save the entry counts as existing, so a later exit
					// without saving no longer deletes it.
					if (SaveDataToDisk(false)) IsExistingEntry = true;
				}
				else if (interaction.InteractionType == InteractionType.ExitAllScreens)
				{
					saveInteractionResult?.Invoke(null);
					ShowQuitDialog();
				}
				else
				{
					if (interaction.InteractValue != null)
					{
						// Since some string values might have been saved onto InteractValue from the starting / parent screen,
						// we need to clone the INTERACTION, as not to reverse evaluate every new window, (important for geocoder)
						interaction = new ScreenDesignInteraction()
						{
							InteractionType = interaction.InteractionType,
							InteractScreen = interaction.InteractScreen,
							InteractValue = interaction.InteractValue,
							ReloadDatanames = interaction.ReloadDatanames
						};

						// Single Quote needs escaping if building in json designer, refactor linq ops
						var escaped = ScreenDesignUtils.OpensScreenWithFormulaParameter(interaction);
						// Data names in the value are replaced with current answers at this index.
						// The copy made above keeps the shared interaction unchanged.
						interaction.InteractValue = FormulaUtils.ReplaceDataNames(FormController.FormDef, interaction.InteractValue, index, escaped);
					}
					if (interaction.InteractionType == InteractionType.GeocodeAddress) // fix for not ToString DataNames
					{
						GeocodeAddress(interaction.InteractValue, saveInteractionResult);
						return true;
					}
					// The nav bar path stops here so the base handler can deal with the remaining
					// interaction types.
					if (isFormInteractionOnly) return false;

					var prompt = _fc.GetQuestionPrompt(index);
					// Splits on ',' or ';'. "a;b, c" gives "a", "b" and " c", which
					// RecalculateFields trims on return.
					_dataNamesToReload = interaction.ReloadDatanames.HasValue() ? interaction.ReloadDatanames.Split(',', ';').ToList() : new List<string>();
					AppConfig.Navigation.NavigateInteractionAsync(interaction, prompt.QuestionText, result =>
					{
						// A non-null result is an error text and is shown as an alert. Otherwise
						// the caller's callback runs.
						if (result != null)
						{
							ShowAlert(result);
							return;
						}
						saveInteractionResult?.Invoke(null);
					});
				}

			}
			catch (Exception e)
			{
				// Exceptions are logged, a generic alert is shown and false is returned.
				AppConfig.Logger.Error(e, null, false, "HandleInteractionInternal");
				ShowAlert(T.ActionError);
				return false;
			}
			return true;
		}

		private void PopulateGallery(List<string> fileNames, GalleryWidgetPR galleryPR, string captionTxt)
		{
			// Writes the file names into the gallery's repeat, with a caption when one was
			// entered, then triggers dependents, refreshes the widget and clears the waiting flag.
			var jrRefs = captionTxt.HasValue()
				? _fc.FormDef.PopulateGallery(galleryPR.Model, fileNames, galleryPR.CaptionDataName, captionTxt)
				: _fc.FormDef.PopulateGallery(galleryPR.Model, fileNames);
			galleryPR.ApplyWatermarkAndTriggerHotDataDependencies(jrRefs);
			galleryPR.RefreshWidget(FormElementStateChange.Filter);
			EvaluationContext.ClearHotData();
			AppConfig.Navigation.IsWaitingOnExternalResult = false;
		}

		private void HandleGalleryResult(AppView fromView, GalleryWidgetPR galleryPR, object result, string captionTxt = null)
		{
			// HandleGalleryResult invoked by both capture from file system and media picker
			if (fromView == AppView.ExtImageCapture)
			{
				// A camera capture returns a single file name. The media picker returns the names
				// together with a count of excluded files.
				var fileName = result as string;
				if (fileName.HasValue())
				{
					var fileNames = galleryPR.ProcessMediaFiles(new List<string> { fileName });
					PopulateGallery(fileNames, galleryPR, captionTxt);
				}
			}
			else if (result is Tuple<List<string>, int> fileTuple)
			{
				var fileNames = fileTuple.Item1; // e.g. order must be time taken to merge correspond with captions
				var filesExcluded = fileTuple.Item2;
				// Excluded files are reported, and an empty selection adds nothing.
				if (filesExcluded > 0)
				{
					ShowAlert(string.Format(T.MediaFilesExcluded, filesExcluded));
				}
				if (fileNames.HasValues())
				{
					var jrRefs = galleryPR.ProcessMediaFiles(fileNames);
					PopulateGallery(jrRefs, galleryPR, captionTxt);
				}
			}
			return;
		}

		/// <summary>
		/// This will put a save message prompt up, it can be slow.
		/// </summary>
		public void HandleExternalResult(AppView fromView, object result)
		{
			// Moved to the background worker because handling the result may save and can be slow.
			BgWorker?.Schedule(() =>
			{
				HandleExternalResultBg(fromView, result);
			});
		}
		/// <summary>
		/// This will put a save message prompt up, it can be slow.
		/// </summary>
		private void HandleExternalResultBg(AppView fromView, object result)
		{
			AppConfig.Recorder?.RecordCurrentPresenterMethodCall(new CurrentPresenterMethodCallInfo(
				nameof(HandleExternalResult), new object[] { fromView, result }));
			var widget = FindWaitingWidget();
			// MultiMedia-Widget & MultiMedia-Gallery.
			if (widget is GalleryWidgetPR galleryPR)
			{
				// A waiting gallery stops waiting and stops any location capture. Without a
				// caption popup, or with a null result, the files are added at once. Otherwise a
				// caption dialog decides, and Cancel adds nothing.
				galleryPR.IsWaitingForData = false;
				if (galleryPR.IncludeGeo) AppConfig.Geo.RaiseLocationCapturedAndStop();
				if (!galleryPR.ShowCaptionPopup || result == null)
				{
					HandleGalleryResult(fromView, galleryPR, result);
					base.SetBusy(false, null, true);
					// This branch returns before the try below, so the finally does not run.
					// PopulateGallery clears the same state when files are added.
					return;
				}

				Page.InputDialog.Title = T.Caption;
				Page.InputDialog.Message = T.EnterCaption;
				Page.InputDialog.Option1 = T.Ok;
				Page.InputDialog.Option2 = T.Cancel;
				Page.InputDialog.HintText = T.TextHint;
				Page.InputDialog.OptionSelected = optResult =>
				{
					if (optResult != null)
					{
						if (optResult?.Option == DialogOption.Option1)
							HandleGalleryResult(fromView, galleryPR, result, optResult?.Input);
					}
					base.SetBusy(false, null, true);
				};
				Page.InputDialog.Show();
				return;
			}

			try
			{
				if (result is string answerFile)
				{
					// Map captures are accepted without a file check. Any other path must exist on
					// disk.
					if (fromView == AppView.MapCapture || AppConfig.FileSystem.FileExists(answerFile))
					{
						SetBinaryData(answerFile);
					}
					else
					{
						ShowAlert(T.FileCouldNotBeRetrieved);
						AppConfig.Logger.Error("Result file does not exist: " + result, null, false, "HandleExternalResultBg");
					}
					base.SetBusy(false, null, true);
					return;
				}

				// A result that is not a string only ends the waiting state on the widget that was
				// waiting.
				AppConfig.Logger.Debug("HandleExternalResult: Null result", "HandleExternalResultBg");
				widget = FindWaitingWidget();
				if (widget != null)
				{
					widget.IsWaitingForData = false;
					if (widget is ImageWidgetPR imageWidget && imageWidget.IncludeGeo) AppConfig.Geo.RaiseLocationCapturedAndStop();
					if (widget is GalleryMediaWidgetPR mediaWidget && mediaWidget.IncludeGeo) AppConfig.Geo.RaiseLocationCapturedAndStop();
				}

				base.SetBusy(false, null, true);
			}
			finally // Externally this flag is also advisory, for TryExternal failure.
			{
				// Always clears hot data and the waiting flag once a non-gallery result has been
				// handled.
				EvaluationContext.ClearHotData();
				AppConfig.Navigation.IsWaitingOnExternalResult = false;
			}
		}

		public IGetsExternalData FindWaitingWidget()
		{
			// Returns the first widget waiting for external data, or null when none is waiting or
			// no page is built.
			if (CurrentWidgets == null) return null;
			foreach (var widget in CurrentWidgets)
			{
				if (widget is IGetsExternalData extWidget && extWidget.IsWaitingForData)
					return extWidget;
			}
			return null;
		}

		public T FindQuestionVMOfType<T>() where T : class, IFormWidgetPresenter
		{
			// Returns the first current widget of the requested type, or null.
			if (CurrentWidgets.IsNullOrEmpty()) return null;
			foreach (var widget in CurrentWidgets)
			{
				if (widget is T vm)
					return vm;
			}
			return null;
		}

		private void SetBinaryData(string answer)
		{
			if (FindWaitingWidget() is IBinaryWidgetPR binaryWidget)
			{
				// The file path goes to the waiting widget, then the form is auto-saved without
				// constraint checks.
				binaryWidget.SetBinaryData(answer);
				SaveAnswersForCurrentScreen(false);
			}
			else
			{
				// With no widget waiting, the answer is only logged together with the path.
				var e = new Exception("No Waiting VM");
				e.Data["Answer"] = answer;
				AppConfig.Logger.Error(e, null, false, "SetBinaryData");
			}
		}

		public List<ValidationFail> ValidateForm(FormIndex upToIndex = null)
		{
			// Returns an empty list when the form is read-only or validation is switched off.
			if (IsReadOnlyMode) return new List<ValidationFail>();
			if (AppConfig.SupportLogin?.DisableFormValidation ?? false) return new List<ValidationFail>();
			if (DisableFormValidation) return new List<ValidationFail>();
			var currentIndex = _fc.FormIndex;
			// Re-answers every question with its own value from the start, collecting each non-OK
			// result until upToIndex, which is excluded. The original index is then restored.
			_fc.JumpToIndex(FormIndex.CreateBeginningOfFormIndex());
			var fails = new List<ValidationFail>();
			int evt;
			while ((evt = _fc.StepToNextEvent(false)) != FormController.FORM_END)
			{
				if (upToIndex != null && _fc.FormIndex.Equals(upToIndex)) break;
				if (evt == FormController.QUESTION_PROMPT)
				{
					var saveResult = _fc.AnswerQuestion(_fc.QuestionPrompt.AnswerValue, false);
					if (saveResult != AnswerValidationResult.OK)
					{
						var questionText = _fc.QuestionPrompt.QuestionText ?? string.Empty;
						int substringAt = D.IsWide ? 80 : 40;
						// Question text is cut at 80 characters on wide screens and 40 otherwise,
						// with "..." added.
						if (questionText.Length > substringAt) questionText = questionText.Substring(0, substringAt) + "...";
						fails.Add(new ValidationFail()
						{
							Index = _fc.FormIndex,
							QuestionText = questionText,
							ErrorMessage = GetConstraintMessage(_fc.QuestionPrompt, saveResult, false)
						});
					}
				}
			}
			_fc.JumpToIndex(currentIndex);
			return fails;
		}

		private string GetConstraintMessage(FormEntryPrompt fep, AnswerValidationResult saveStatus, bool appendQuestionText = true, int repeatMinReq = 0)
		{
			var questionText = fep.QuestionText ?? string.Empty;
			string def = null, constraint = null;
			// Messages are tried in order: the constraint text, then the invalid message, then a
			// default. A custom message is returned on its own. A default has a newline and the
			// shortened question text appended, except for RangeMin, whose default names the
			// question and the minimum.
			switch (saveStatus)
			{
				case AnswerValidationResult.ConstraintViolated:
					constraint = fep.ConstraintText;
					if (string.IsNullOrEmpty(constraint)) constraint = fep.InvalidMessage;
					if (string.IsNullOrEmpty(constraint)) def = T.AnswerInvalid;
					break;
				case AnswerValidationResult.RequiredButEmpty:
					constraint = fep.InvalidMessage;
					if (string.IsNullOrEmpty(constraint)) def = T.AnswerRequired;
					break;
				case AnswerValidationResult.RangeMin:
					constraint = fep.InvalidMessage;
					appendQuestionText = false;
					if (string.IsNullOrEmpty(constraint)) def = string.Format(T.RepeatMinReq, questionText, repeatMinReq);
					break;
			}
			if (constraint?.Length > 0) return constraint;
			if (!appendQuestionText) return def;
			// Foreign language predicates are usually 1 to 1, not more verbose than English
			// Just a quick fix to keep the constraint popup at a reasonable size
			int substringAt = D.IsWide ? 80 : 40;
			// For example, a required question with a 100-character text on a phone gets the
			// default text, a newline and the first 40 characters followed by "...".
			if (questionText.Length > substringAt)
				questionText = questionText.Substring(0, substringAt) + "...";
			return def + "\n" + questionText;
		}

		public bool IsSavingCurrentScreen { get; set; }
		public bool SaveAnswersForCurrentScreen(bool evaluateConstraints)
		{
			// The flag is reset in finally, so it stays true only while a save is running, even
			// when the save throws.
			IsSavingCurrentScreen = true;
			try { return SaveAnswersForCurrentScreenInternal(evaluateConstraints); }
			finally { IsSavingCurrentScreen = false; }
		}
		private bool SaveAnswersForCurrentScreenInternal(bool evaluateConstraints)
		{
			// Returns true without writing anything when the form is read-only or validation is
			// switched off.
			if (IsReadOnlyMode) return true;
			if (AppConfig.SupportLogin?.DisableFormValidation ?? false) return true;
			if (DisableFormValidation) return true;
			// Without constraint checks, widget answers are not pushed here. The form is written
			// to disk as the controller holds it.
			if (!evaluateConstraints)
			{
				FormEntry.SaveText = T.AutoSaved;
				new FormSaveToDisk().SaveForm(this, false);
				return true;
			}
			if (_fc.Event == FormController.QUESTION_PROMPT || (_fc.Event == FormController.QUESTIONS_IN_RANGE && _fc.IndexIsInFieldList))
			{
				foreach (var widget in CurrentWidgets)
				{
					var index = widget.Model.FormIndex;
					// Only widgets that sit on a question prompt are saved. Section widgets on
					// other events are left alone.
					if (_fc.GetEvent(index) == FormController.QUESTION_PROMPT)
					{
						var saveStatus = SaveAnswerForWidget(widget, evaluateConstraints);
						if (saveStatus == AnswerValidationResult.Error)
						{
							// An Error result has already been shown as a critical error. The loop
							// stops, and the form is still written and reported as saved.
							break;
						}
						if (evaluateConstraints && saveStatus != AnswerValidationResult.OK)
						{
							// View model has no idea currently how to deal with this validation issue, it will just save any acceptable incomplete answer
							// It can leave validation errors in an error state, so we need to show the user a message after a failed form.EvaluateConstraints
							int repeatMinReq = 0;
							if (saveStatus == AnswerValidationResult.RangeMin)
							{
								// RangeMin comes from table or gallery sections below their
								// minimum. The minimum is read from the group at TableIndex for
								// the message.
								repeatMinReq = ((_fc.FormDef.GetChild(widget.Model.TableIndex) as GroupDef)).GetAttributeValueInt("repeatMin", -1);
							}
							if (Page.ContentHost != null)
							{
								var host = Page.ContentHost.Children[0] as FormWidgetHostVView;
								if (host != null)
								{
									var vWidget = host.Widgets.FirstOrDefault(w => w == widget.GetVWidget());
									if (vWidget != null) host.WidgetScroller.ScrollTo(vWidget);
								}
							}
							// Stops at the first failing widget, scrolled into view, and returns
							// false without writing the form.
							ShowConstraintMessage(_fc.GetQuestionPrompt(index), saveStatus, repeatMinReq);
							return false;
						}
					}
				}
			}
			FormEntry.SaveText = T.AutoSaved;
			new FormSaveToDisk().SaveForm(this, false);
			return true;
		}

		public AnswerValidationResult ValidateAnswer(FormIndex index, IAnswerData answer)
		{
			// Returns OK without validating when the form is read-only or validation is switched
			// off.
			if (IsReadOnlyMode) return AnswerValidationResult.OK;
			if (AppConfig.SupportLogin?.DisableFormValidation ?? false) return AnswerValidationResult.OK;
			if (DisableFormValidation) return AnswerValidationResult.OK;
			return _fc.ValidateAnswer(index, answer);
		}

		/// <summary>
		/// Saves the answer to a question to the ODKCollect FormController.
		/// </summary>
		/// <returns></returns>
		public AnswerValidationResult SaveAnswer(IAnswerData answer, FormIndex index, bool evaluateConstraints, bool forceTrigger = false, bool showConstraintMessage = true, bool ignoreValidationTrigger = false)
		{
			if (IsReadOnlyMode) return AnswerValidationResult.OK;
			try
			{
				// Since form results may still upload in the background after returning to dashboard,
				// forms have the right to record not just things saved as the user, but things saved by
				// a system entity on the user's behalf.
				AppConfig.Recorder?.AsSystem();
				// The answer is stored before validation, so even an invalid answer is kept in the
				// controller.
				_fc.SaveAnswer(index, answer, forceTrigger);
				AppConfig.Recorder?.AsUser();

				if (AppConfig.SupportLogin?.DisableFormValidation ?? false)
					return AnswerValidationResult.OK;

				if (DisableFormValidation)
					return AnswerValidationResult.OK;

				AnswerValidationResult saveStatus = AnswerValidationResult.OK;
				if (evaluateConstraints)
				{
					saveStatus = _fc.ValidateAnswer(index, answer);
				}

				if (!ignoreValidationTrigger)
					ValidationTrigger(saveStatus, index, showConstraintMessage);
				
				return saveStatus;
			}
			catch (Exception e)
			{
				AppConfig.Recorder?.AsUser();
				ShowCriticalError(e.Message, e);
				return AnswerValidationResult.Error;
			}
		}

		private AnswerValidationResult SaveAnswerForWidget(IFormWidgetPresenter widgetPR, bool evalConstraints)
		{
			IAnswerData answer = widgetPR.GetAnswer();
			FormIndex index = widgetPR.Model.FormIndex;
			// Validation triggering is suppressed inside SaveAnswer, so it fires once here after
			// the table check. Failures mark the widget invalid without a popup.
			AnswerValidationResult saveStatus = SaveAnswer(answer, index, evalConstraints, false, true, true);
			if (saveStatus != AnswerValidationResult.OK)
			{
				// Set question widget errors
				ValidationTrigger(saveStatus, index, false);
				return saveStatus;
			}
			// Get Repeat Min
			if (evalConstraints && widgetPR.Model.Question.ControlType == WidgetType.Section
				&& widgetPR.Model.AppearanceHint?.In("table", "gallery") == true && widgetPR.Model.mTreeElement.IsRelevant())
			{
				// Need to evaluate form level min and max before table view on view transitions to prevent nav.
				int repeatMinReq = ((_fc.FormDef.GetChild(widgetPR.Model.TableIndex) as GroupDef))?.GetAttributeValueInt("repeatMin", -1) ?? -1;
				// For tables and galleries, too few rows count as RangeMin. With repeatMin 2 and
				// one row, saving fails.
				if (repeatMinReq > 0 && widgetPR.RepeatCount < repeatMinReq)
					saveStatus = AnswerValidationResult.RangeMin;
			}
			ValidationTrigger(saveStatus, index, false);
			return saveStatus;
		}

		/// <summary>
		/// Sets form option in format { bool StateValid, string QuestionText, string ErrorText }
		/// Where QuestionText and ErrorText is In Foreign Language TranslateForm(FormIndexReference))
		/// </summary>
		private void ValidationTrigger(AnswerValidationResult validationResult, FormIndex index, bool showConstraintMessage = true, int repeatMinReq = 0)
		{
			// Resolves the element for the index and tells its observers, which are the widgets,
			// whether it is now valid or invalid. The popup is shown only on request.
			TreeReference treeReference = index.GetReference();
			TreeElement elementAtRef = _fc.Instance.ResolveReference(treeReference);
			if (validationResult != AnswerValidationResult.OK)
			{
				elementAtRef.AlertStateObservers(FormElementStateChange.Invalid);

				if (showConstraintMessage)
				{
					ShowConstraintMessage(_fc.GetQuestionPrompt(index), validationResult, repeatMinReq);
				}
			}
			else
			{
				elementAtRef.AlertStateObservers(FormElementStateChange.Valid);
			}
		}

		private bool SaveDataToDisk(bool isComplete)
		{
			// A complete save validates the current screen first. A draft save skips the checks.
			if (!SaveAnswersForCurrentScreen(isComplete))
				return false;
			if (StepResult != null)
			{
				FormEntry.ResultJsv = StepResult.ToJsv();
			}
			SetBusy(true, T.Saving);
			// We don't want save status from widgets (forceSave: true) to display, because the form has already gone
			FormEntry.SaveText = string.Empty;
			var saveForm = new FormSaveToDisk();
			int saveResult = saveForm.SaveForm(this, isComplete);
			SetBusy(false); // Show form after background task returns to UI thread.
			switch (saveResult)
			{
				// SAVED counts as success. SAVE_ERROR shows a save error, and any other value
				// returns false without a message.
				case FormSaveToDisk.SAVED:
					if (isComplete && !Model.Config.NoUpload)
						ShowInfoMessage(T.DataWillUpload, 3000);
					else
						ShowInfoMessage(T.Saved, 3000);
					return true;
				case FormSaveToDisk.SAVE_ERROR:
					ShowAlert(T.SaveError);
					return false;
			}
			return false;
		}

		public void ShowConstraintMessage(FormEntryPrompt fep, AnswerValidationResult saveStatus, int repeatMinReq = 0)
		{
			var message = GetConstraintMessage(fep, saveStatus, true, repeatMinReq);
			ShowAlert(message);
		}

		public void ShowRepeatDialog(FormIndex jumpBackToOnNo = null)
		{
			// Does nothing while another dialog is open. A read-only form skips the question and
			// moves on.
			if (Page.Dialog.IsShowing) return;
			if (IsReadOnlyMode)
			{
				MoveNext();
				return;
			}
			var title = string.Empty;
			var message = string.Empty;
			// The wording depends on whether repeats already exist and whether the group has a
			// text.
			if (_fc.LastRepeatCount > 0)
			{
				title = string.IsNullOrEmpty(_fc.LastGroupText) ? T.AddGroup : string.Format(T.AddGroupTitle, _fc.LastGroupText);
				message = string.IsNullOrEmpty(_fc.LastGroupText) ? T.AddAnother : string.Format(T.AddAnotherMessage, _fc.LastGroupText);
			}
			else
			{
				title = string.IsNullOrEmpty(_fc.LastGroupText) ? T.AddGroup : string.Format(T.AddGroupTitle, _fc.LastGroupText);
				message = string.IsNullOrEmpty(_fc.LastGroupText) ? T.AddGroup : string.Format(T.AddGroupMessage, _fc.LastGroupText);
			}
			Page.Dialog.Title = title;
			Page.Dialog.Message = message;
			Page.Dialog.Option1 = T.Yes;
			Page.Dialog.Option2 = T.No;
			Page.Dialog.Option3 = null;
			// Option 0 (Yes) adds a repeat and enters it. No moves on, or returns to
			// jumpBackToOnNo when one was given.
			Page.Dialog.OptionSelected = (option) =>
			{
				if (option == 0)
				{
					try
					{
						NewRepeat();
						MoveNext();
					}
					catch (Exception e)
					{
						ShowCriticalError(e.Message, e);
					}
				}
				else
				{
					if (jumpBackToOnNo == null)
					{
						MoveNext();
						return;
					}
					_fc.JumpToIndex(jumpBackToOnNo);
					RefreshCurrentView(TransitionAnimation.Fade);
				}
			};
			Page.Dialog.Show();
		}

		public void ShowDeleteRepeatDialog()
		{
			if (Page.Dialog.IsShowing) return;
			var title = string.IsNullOrEmpty(_fc.LastGroupText) ? T.DeleteRepeat : string.Format(T.DeleteGroupTitle, _fc.LastGroupText);
			Page.Dialog.Title = title;
			Page.Dialog.Message = null;
			Page.Dialog.Option1 = T.Yes;
			Page.Dialog.Option2 = T.No;
			Page.Dialog.Option3 = null;
			// Yes deletes the current repeat and goes back. A failed delete shows the error and
			// stays. No only redraws the page.
			Page.Dialog.OptionSelected = (option) =>
			{
				if (option == 0)
				{
					try
					{
						_fc.DeleteRepeat();
					}
					catch (Exception e)
					{
						ShowCriticalError(e.Message, e);
						return;
					}
					MovePrevious();
				}
				else
				{
					RefreshCurrentView(TransitionAnimation.Fade);
				}
			};
			Page.Dialog.Show();
		}

		public void ShowQuitDialog()
		{
			// History view just goes back, and history edit takes the no-save path. Forms that
			// ignore in-progress entries exit at once, deleting an entry not linked to a task.
			// Otherwise the user chooses between save, no save and cancel.
			if (Page.Dialog.IsShowing || Model == null) return;
			if (IsHistoryViewMode) { AppConfig.Navigation.QueueGoBack(); return; }
			if (IsHistoryEditMode) { NoSaveAndExit(); return; }
			if (Model.Config.IgnoreInProgressEntries)
			{
				if (FormEntry.TaskId == Guid.Empty) FormEntry.Delete(true);
				SetExit();
				return;
			}
			Page.Dialog.Title = string.Format(T.Quit, Title);
			Page.Dialog.Message = null;
			Page.Dialog.Option1 = T.SaveAndExit;
			Page.Dialog.Option2 = T.ExitWithoutSaving;
			Page.Dialog.Option3 = T.Cancel;
			Page.Dialog.OptionSelected = (option) =>
			{
				switch (option)
				{
					case 0:
						SaveAndExit();
						break;
					case 1:
						NoSaveAndExit();
						break;
				}
			};
			Page.Dialog.Show();
		}

		public void ShowConfirmNoSaveDialog()
		{
			if (Page.Dialog.IsShowing) return;
			Page.Dialog.Title = IsHistoryEditMode ? T.ConfirmHistoryExit : T.ConfirmExit;
			Page.Dialog.Message = IsHistoryEditMode ? T.ConfirmExitHistoryMessage : T.ConfirmExitMessage;
			Page.Dialog.Option1 = T.YesExit;
			Page.Dialog.Option2 = T.Cancel;
			Page.Dialog.Option3 = null;
			// Yes deletes a new entry, but never an existing one, and exits. Cancel only closes
			// the dialog.
			Page.Dialog.OptionSelected = (option) =>
			{
				Page.Dialog.Dismiss();
				if (option == 0)
				{
					if (FormEntry != null) { if (!IsExistingEntry) FormEntry.Delete(true); }
					SetExit();
				}
			};
			Page.Dialog.Show();
		}

		/// <summary>
		/// One-shot scroll target. SetCurrentView scrolls to the matching widget and clears it.
		/// </summary>
		public string ScrollToTextID { get; set; }

		public virtual void RefreshCurrentView(TransitionAnimation animation = TransitionAnimation.Fade)
		{
			var evt = _fc.Event;
			// Outside tables, steps back past repeat junctures and non-field-list groups to the
			// nearest displayable event. Inside a table, the current event is used as it is.
			if (!CurrentTableStack.Any())
			{
				// Skip repeat or test hidden grouping so we can go up level groups
				while (evt == FormController.REPEAT_JUNCTURE || (evt == FormController.QUESTIONS_IN_RANGE && !_fc.IndexIsInFieldList) || evt == FormController.REPEAT_JUNCTURE_NEXT)
				{
					evt = _fc.StepToPreviousEvent();
				}
			}
			var view = CreateView(evt);
			if (view != null)
				SetCurrentView(view, animation);
		}

		public void SetCurrentView(VLayout view, TransitionAnimation animation)
		{
			// Sets the nav flags: disableNav hides both buttons unless the support login forces
			// them. End, validation and table views show only Previous. The start view, or the
			// first question when the splash is hidden, shows only Next.
			var disableNav = _fc.FormDef.Attributes.ContainsKey("disableNav");
			if (AppConfig.SupportLogin?.AlwaysShowFormNavButtons ?? false) disableNav = false;
			if (disableNav)
			{
				ShowNext = false;
				ShowPrevious = false;
			}
			else if (view is FormEndVView || view is FormValidationVView || CurrentTableStack.Any()) // show previous not end
			{
				ShowNext = false;
				ShowPrevious = true;
			}
			else if (view is FormStartVView || (Model.Config.HideSplash && _fc.FormIndex.Equals(_firstQuestionIndex)))
			{
				ShowNext = true;
				ShowPrevious = false;
			}
			else
			{
				ShowNext = true;
				ShowPrevious = true;
			}
			this.SetNavBar();
			// The pages tab is rebuilt before the new content goes in and attached after it.
			if (ShowPagesTab) SetPagesTab();
			Page.SetContent(view, animation);
			if (ShowPagesTab) Page.AttachTabs?.Invoke();
			if (view is FormWidgetHostVView formWidgetHostView && ScrollToTextID.HasValue())
			{
				var focusWidget = CurrentWidgets.FirstOrDefault(w => w.Model.TextID.FastEqualsIgnoreCase(ScrollToTextID));
				if (focusWidget != null)
				{
					var vWidget = formWidgetHostView.Widgets.FirstOrDefault(w => w == focusWidget.GetVWidget());
					if (vWidget != null)
					{
						if (vWidget is TableSectionVWidget tableWidget && _lastTableRowIdx != -1 && tableWidget.Rows.Count > 0)
						{
							// A remembered row past the end is clamped. Row 5 in a three-row table
							// scrolls to row 2, the last one.
							if (_lastTableRowIdx > tableWidget.Rows.Count - 1) _lastTableRowIdx = tableWidget.Rows.Count - 1;
							formWidgetHostView.WidgetScroller.ScrollTo(tableWidget.Rows[_lastTableRowIdx]);
						}
						else
						{
							formWidgetHostView.WidgetScroller.ScrollTo(vWidget);
						}
					}
				}
				ScrollToTextID = string.Empty;
			}

			base.SetBusy(false, null, true);
		}

		private VLayout CreateView(int evt)
		{
			try
			{
				// With the splash hidden or in history edit, the start event is replaced by the
				// first displayable event, and _firstQuestionIndex follows each step. A leading
				// repeat juncture is handled and no view is returned.
				if (IsHistoryEditMode || Model.Config.HideSplash)
				{
					if (evt == FormController.FORM_START)
					{
						// Step to first engaged event
						evt = -1;
						while (evt != FormController.FORM_END)
						{
							evt = _fc.StepToNextEvent(true);
							_firstQuestionIndex = _fc.FormIndex;
							if (evt == FormController.QUESTION_PROMPT) break;
							if (evt == FormController.FORM_END) break;
							if (evt == FormController.QUESTIONS_IN_RANGE && _fc.IndexIsInFieldList && _fc.GetQuestionPrompts().Length != 0) break;
							if (evt == FormController.REPEAT_JUNCTURE)
							{
								// start the sequence
								var hitLimit = HandleRepeatMinMax(false);
								if (hitLimit != RepeatMinMaxResult.None) MoveNext();
								else ShowRepeatDialog();
								return null;
							}
						}
					}
				}


				var widget = FindQuestionVMOfType<StepWidgetPR>();
				// Captured before ResetWidgets clears the widgets it is read from.
				var currentStepIndex = widget != null && widget.IsCurrentStep ? CurrentWidgets.Last().Model.FormIndex : null; // re saving current screen, indicates that a validation error was found below it

				// Old widgets are disposed before any of the cases below builds new ones.
				ResetWidgets();
				switch (evt)
				{
					case FormController.FORM_START:
						return GenerateStartView();

					case FormController.FORM_END:
						// The end of the form runs validation first, and any failure shows the
						// validation page instead.
						var invalid = ValidateForm(currentStepIndex);
						if (invalid.Count > 0)
						{
							InvalidFields = invalid;
							return GenerateValidationView();
						}
						return GenerateEndView();

					case FormController.QUESTION_PROMPT:
					case FormController.QUESTIONS_IN_RANGE:
						var prompts = _fc.GetQuestionPrompts();
						foreach (var prompt in prompts)
						{
							var widgetPR = CreateWidgetPR(prompt);
							// action widget returns null
							if (widgetPR == null) continue;
							widgetPR.Initialise();
							CurrentWidgets.Add(widgetPR);
						}
						return GenerateFormPageView();

					default:
						AppConfig.Logger.Error("Attempted to create a view for unsupported event: " + evt, null, false, "CreateView");
						// Unsupported events are logged and the start view is shown.
						return GenerateStartView();
				}
			}
			catch (Exception e)
			{
				// Errors are shown as critical errors, and null tells callers that no view should
				// be set.
				ShowCriticalError(e.Message, e);
			}
			return null;
		}

		private IFormWidgetPresenter CreateWidgetPR(FormEntryPrompt fep)
		{
			// Picks a presenter by control type, then by data type or appearance hint. Text hints
			// are compared ignoring case, while "inline" barcodes need an exact match and are not
			// used on Windows.
			var appearanceHint = fep.AppearanceHint ?? string.Empty;
			switch (fep.ControlType)
			{
				case WidgetType.Text:
					switch ((DataType)fep.DataType)
					{
						case DataType.DateTime:
							return new DateTimeWidgetPR(fep, this);
						case DataType.Date:
							return new DateWidgetPR(fep, this);
						case DataType.Time:
							return new TimeWidgetPR(fep, this);
						case DataType.Decimal:
							return new DecimalWidgetPR(fep, this);
						case DataType.Integer:
						case DataType.Long:
							return new IntegerWidgetPR(fep, this);
						case DataType.GeoPoint:
							return new GeoPointWidgetPR(fep, this);
						case DataType.Barcode:
							return appearanceHint.Equals("inline") && D.OS != DeviceOS.Windows
								? new BarcodeInlineWidgetPR(fep, this)
								: new BarcodeCaptureWidgetPR(fep, this);
						case DataType.Text:
							if (appearanceHint.Equals("numbers", StringComparison.CurrentCultureIgnoreCase))
							{
								return new IntegerWidgetPR(fep, this);
							}
							if (appearanceHint.Equals("nfc", StringComparison.CurrentCultureIgnoreCase))
							{
								return new NFCWidgetPR(fep, this);
							}
							if (appearanceHint.Equals("step", StringComparison.CurrentCultureIgnoreCase))
							{
								return new StepWidgetPR(fep, this);
							}
							if (appearanceHint.Equals("action", StringComparison.CurrentCultureIgnoreCase))
							{
								return new ActionWidgetPR(fep, this);
							}
							if (appearanceHint.Equals("rest", StringComparison.CurrentCultureIgnoreCase))
							{
								var restVm = new RestWidgetPR(fep, this);
								// We will run our query as soon as the form loads
								if (restVm.Event == FormController.FORM_START_Q1) _onLoadRestWidgets.Add(restVm);
								return restVm;
							}
							if (appearanceHint.Equals("ocr", StringComparison.CurrentCultureIgnoreCase))
							{
								return new OCRWidgetPR(fep, this);
							}
							return new StringWidgetPR(fep, this);
						default:
							return new StringWidgetPR(fep, this);
					}

				case WidgetType.Image:
					if (appearanceHint?.Equals("gallery", StringComparison.CurrentCultureIgnoreCase) == true)
					{
						return new GalleryMediaWidgetPR(fep, this);
					}
					if (appearanceHint?.Equals("sketch", StringComparison.CurrentCultureIgnoreCase) == true)
					{
						return new SketchWidgetPR(fep, this);
					}
					if (appearanceHint?.Equals("signature", StringComparison.CurrentCultureIgnoreCase) == true)
					{
						return new SignatureWidgetPR(fep, this);
					}
					if (appearanceHint?.Equals("qr", StringComparison.CurrentCultureIgnoreCase) == true)
					{
						return new QRWidgetPR(fep, this);
					}
					return new ImageWidgetPR(fep, this);


				case WidgetType.Audio:
					return new AudioWidgetPR(fep, this);
				case WidgetType.Video:
					return new VideoWidgetPR(fep, this);
				case WidgetType.SelectOne:
					if (appearanceHint?.Equals("datasource") == true)
					{
						var options = fep.SelectChoices;
						// A "datasource" single select gets no widget, and CreateView skips the
						// null.
						return null;
					}
					return new ChoicesSuperWidgetPR(fep, this);
				case WidgetType.SelectMultiple:
					return new ChoicesSuperWidgetPR(fep, this);
				case WidgetType.Section:
					if (appearanceHint != null)
					{
						if (appearanceHint.Equals("table", StringComparison.CurrentCultureIgnoreCase))
							return new TableSectionWidgetPR(fep, this);
						if (appearanceHint.Equals("gallery", StringComparison.CurrentCultureIgnoreCase))
							return new GalleryWidgetPR(fep, this);
					}
					return new SectionWidgetPR(fep, this);
				case WidgetType.Button:
					return new FileWidgetPR(fep, this);
				default:
					return new StringWidgetPR(fep, this);
			}
		}

		private void ResetWidgets()
		{
			// The batcher is paused while the old page is hidden and its widgets are disposed.
			// Resume runs in finally even if a Dispose throws.
			Page.Batcher.Pause();
			try
			{
				// the old page leaves layout with its widgets, until SetContent replaces it
				if (Page.ContentHost?.Count > 0) Page.ContentHost.Children[0].Excluded = true;
				if (CurrentWidgets != null)
					foreach (var widget in CurrentWidgets) widget.Dispose();
				CurrentWidgets = new List<IFormWidgetPresenter>();
			}
			finally { Page.Batcher.Resume(); }
		}

		public override void Dispose()
		{
			// Disposes the widgets and drops the entry, the model and the controller before the
			// base cleanup.
			ResetWidgets();
			FormEntry = null;
			Model = null;
			_fc = null;
			base.Dispose();
		}

		public override string ToString()
		{
			// Debug text: title, form id, provider id and the first widget's question text, with
			// empty fields when there is no model.
			string question = string.Empty;
			if (CurrentWidgets != null && CurrentWidgets.Count > 0 && CurrentWidgets[0].Model != null)
				question = CurrentWidgets[0].Model.QuestionText;
			return string.Format("FormPR: Def={0}[{1}], PId={2}, Curr={3}", Model != null ? Title : string.Empty,
				Model != null ? Model.Id.ToString() : string.Empty, Model != null ? Model.ProviderId.ToString() : string.Empty, question);
		}
	}
}

/*
 * Runs one form-filling session: it loads a form definition and its saved or remembered answers
 * into an NRosa FormController held in _fc, then moves that controller through form events to
 * decide which screen to build, creating one widget view model per question prompt on the page.
 * Navigation through swipes, title buttons, jump interactions, tables and galleries steps the
 * controller forward or backward, saving the current screen's answers first and optionally
 * checking constraints. Many helpers move the shared controller to scan the whole form and then
 * jump back to a remembered index, and their callers depend on that restore. Saving goes through
 * FormSaveToDisk, and completion, exit and repeat choices are offered through the base class
 * dialog properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.Workers;

using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Form.Api;
using NRosa.Model.Xform;
using NRosa.Xpath;

using ODKCollect.Logic;
using ServiceStack.Text;
using ServiceStack.Text.Common;

namespace Synotec.Mobile.ViewModels
{
	/// <summary>
	/// Besides driving the screen, the view model supplies exception context, listens for element
	/// relevance changes to rebuild page tabs, and is the save source handed to FormSaveToDisk.
	/// </summary>
	public class FormVM : ScreenViewModelBase<Models.FormScreen>, IErrorContext, IFormElementStateListener, Workers.IFormSaveSource
    {
        /// <summary>
        /// Guid of the entry being edited; the default Guid means there is no entry yet, which
        /// InitFormEntry treats as a request to create one, storing the new entry's Id here so that
        /// later loads fetch it instead.
        /// </summary>
        private Guid _entryGuid;
        /// <summary>
        /// Key/value parameters given at open; they are passed to the form loader, and an entry
        /// keyed "_title" overrides the screen name as the title.
        /// </summary>
        private List<KeyValue> _fieldParams = null;
        /// <summary>
        /// Guards against a second forward move before the screen changes. It is set when
        /// NextView_Execute starts and cleared by ShowView, the repeat, delete and quit dialogs,
        /// constraint messages and the end-of-form path, so a failed move does not leave navigation
        /// locked.
        /// </summary>
        private bool _beenSwiped;
        /// <summary>
        /// True when the entry existed before this session; exit-without-save deletes the entry
        /// only when this is false.
        /// </summary>
        private bool _isExistingEntry;

        private FormController _fc;
        /// <summary>
        /// Instance XML from an earlier entry, loaded instead of the new entry's own instance when
        /// the user has remember-answers turned on.
        /// </summary>
        private String _rememberedInstancePath = null;
        /// <summary>
        /// REST widgets created while building a view are queued in _onLoadRestWidgets; ShowView
        /// runs their requests once, on the first non-start screen, and then sets this flag so it
        /// never happens again.
        /// </summary>
        private bool _isRestInitialized = false;
        private List<RestWidgetVM> _onLoadRestWidgets = null;

        /// <summary>
        /// _isCompleting blocks a second completion while one is pending; _completeTimer holds the
        /// one-shot timer that runs it.
        /// </summary>
        private bool _isCompleting = false;
        private System.Threading.Timer _completeTimer = null;
        /// <summary>
        /// Index the form opened on when the splash screen is skipped; ShowView hides the Previous
        /// button while the controller sits on it.
        /// </summary>
        private FormIndex _firstQuestionIndex = null;

        /// <summary>
        /// When true, every save and validation entry point returns OK without touching the
        /// answers.
        /// </summary>
        private bool IsReadOnlyMode { get; set; }

        private string FormTitle
        {
            get
            {
                // Example: parameters containing ("_title", "Site visit") give the title "Site
                // visit"; without that key the screen name is used, and an empty string when there
                // is no model either.
                var titleKeyVal = _fieldParams?.FirstOrDefault(kv => kv.Key == "_title");
                return titleKeyVal?.Val ?? Model?.Name ?? string.Empty;
            }
        }

        public bool IsHistoryMode { get; set; }
        /// <summary>
        /// History mode splits by IsReadOnlyMode into a view mode and an edit mode; outside history
        /// mode both are false.
        /// </summary>
        public bool IsHistoryViewMode { get { return IsHistoryMode && IsReadOnlyMode; } }
        public bool IsHistoryEditMode { get { return IsHistoryMode && !IsReadOnlyMode; } }

        /// <summary>
        /// Datanames whose fields must be recalculated after returning from an interaction screen;
        /// HandleInteractionInternal fills it and the reload in Reload clears it.
        /// </summary>
        private List<string> _dataNamesToReload { get; set; }
        public bool ReloadOnReturn
        {
            get { return _dataNamesToReload.HasValues(); }
        }
		
        public FormVM()
		{
            // exists to allow databinding to widget commands
            this.UploadForm_Command = new DelegateCommand(this.UploadForm_Execute);
            this.UploadAndPrintForm_Command = new DelegateCommand(this.UploadAndPrintForm_Execute);
            this.NextView_Command = new DelegateCommand(this.NextView_Execute);
            this.PreviousView_Command = new DelegateCommand(this.PreviousView_Execute);
            this.MenuLanguages_Command = new DelegateCommand(this.MenuLanguages_Execute);
            this.MenuOverview_Command = new DelegateCommand(this.MenuOverview_Execute);
            this.MenuSave_Command = new DelegateCommand(this.MenuSave_Execute);
            this.Languages_Command = new DelegateCommand(this.Languages_Execute);
            this.Clear_Command = new DelegateCommand(this.Clear_Execute);
        }
		
        /// <summary>
        /// Parameter slots: [0] the entry Guid or null for a new entry, [1] the FormScreen model,
        /// [2] optional field parameters, [3] an optional read-only flag whose mere presence
        /// switches on history mode. Example: four parameters ending in false open an existing
        /// entry in history edit mode.
        /// </summary>
        public override void Initialise(object[] parameters)
        {
            if (parameters[0] != null)
                _entryGuid = (Guid)parameters[0];

            Model = parameters[1] as Models.FormScreen;

            if (parameters.Length > 2)
                _fieldParams = parameters[2] as List<KeyValue>;

            if (parameters.Length > 3)
            {
                IsReadOnlyMode = (bool)parameters[3];
                IsHistoryMode = true;
            }

            this.Title = FormTitle;
            // Slot 0 holds the left arrow and slot 1 the right arrow; TitleBtn_Execute maps slot 1
            // to next and any other slot to previous, and SetTitleUI drops a slot whose navigation
            // button is hidden.
            this._titleBar = new FormDesignControl()
			{
                Title = new ScreenDesignTranslationText(Title),
                TitleRightBtn0 = new ScreenDesignButton() { Icon = SystemIcon.ArrowLeft.ToString() },
                TitleRightBtn1 = new ScreenDesignButton() { Icon = SystemIcon.ArrowRight.ToString() }
            };
			SetTitleBar();
		}

		public override bool Reload(bool callerIsBackground, bool force)
        {
            return Reload(callerIsBackground, force, false);
        }

        /// <summary>
        /// Rebuilds the form from disk while keeping the user's place: the current screen is
        /// autosaved, then on a thread-pool thread Load(false) recreates the controller and the
        /// user is returned to the captured index. With reloadDataNames the queued datanames are
        /// also recalculated, on the UI thread, before the jump.
        /// </summary>
        public bool Reload(bool callerIsBackground, bool force, bool reloadDataNames)
        {
            if (!base.Reload(callerIsBackground, force))
                return false;

            // A background caller gets false and no reload.
            if (callerIsBackground)
                return false;
            
            // Both values are taken before the reload because Load passes through InitFormEntry
            // again, which marks the entry as existing; restoring isExisting afterwards keeps an
            // entry created in this session deletable by exit-without-save.
            var currentIndex = _fc.FormIndex;
            var isExisting = !FormEntry.IsNew;

            // Answers are saved without constraint checks so the reloaded instance contains them;
            // a false result cancels the reload.
            if (!SaveAnswersForCurrentScreen(false))
                return false;

            // do the load on another thread within a busy handler; when done, callback and update UI
            SetBusy(true, AppStrings.Current.Loading);
            ThreadPool.QueueUserWorkItem(p =>
            {
                // refreshView is false because the view is built by the JumpTo that follows, not
                // by Load.
                Load(false);
                _isExistingEntry = isExisting;
                
                if (!reloadDataNames)
                {
                    JumpTo(currentIndex, false, FormAnimation.Fade);
                    return;
                }

                Context?.InvokeOnUiThread(() =>
                {
                    try
                    {
                        SetBusy(true, AppStrings.Current.Loading);
                        // Recalculation runs before the jump so the screen rebuilt by JumpTo shows
                        // the updated values.
                        this.RecalculateFields();
                        JumpTo(currentIndex, false, FormAnimation.Fade);
                    }
                    catch (Exception e)
                    {
                        SetCriticalError(e.Message.StripSynotecMentions(), e);
                    }
                    finally
                    {
                        _dataNamesToReload.Clear();
                        SetBusy(false);
                    }
                });
            });
            return true;
        }

        /// <summary>
        /// Walks the whole form and re-saves the answer of every queued dataname with forced
        /// triggering, so calculations that depend on it are rerun; a queued group name reprocesses
        /// every question inside the group. Names not met on the walk are then looked up directly
        /// in the instance. The controller is left at the end of the form, so callers jump back
        /// afterwards.
        /// </summary>
        private void RecalculateFields()
        {
            if (!_dataNamesToReload.HasValues())
                return;

            // make sure none have spaces
            _dataNamesToReload = _dataNamesToReload.Select(s => s.Trim()).ToList();

            // check if it contains "all" -> reload all fields (NOTE: Will there ever be a dataname named "all"?) - '_dataNamesToReload.Count == 1' prevents this from happening inadvertantly
            var allFields = _dataNamesToReload.Count == 1 && _dataNamesToReload.First().FastEqualsIgnoreCase("all");

            var reloadedDataNames = new List<string>();
            // Starting from the beginning means every event is visited once, whatever screen was
            // showing.
            _fc.JumpToIndex(FormIndex.CreateBeginningOfFormIndex());
            var evt = -1;
            while (evt != Constants.EVENT_END_OF_FORM)
            {
                evt = _fc.StepToNextEvent(false);
                if (evt == Constants.EVENT_END_OF_FORM)
                    break;
                
                // group caption
                if (evt == Constants.EVENT_GROUP && (allFields || _dataNamesToReload.Contains(_fc.CaptionPrompt.DataName, StringComparer.OrdinalIgnoreCase)))
                {
                    // save FormIndex because we will jump the FormController to search trigger paths
                    var topOfGroupIndex = _fc.FormIndex;

                    // now jump to search each group question for trigger paths (dataname of first widget)
                    evt = _fc.StepToNextEvent(false);
                    // Events inside the group have deeper indexes, so the loop stops on the first
                    // event after the group.
                    while (_fc.FormIndex.GetDepth() > topOfGroupIndex.GetDepth())
                    {
                        if (evt == Constants.EVENT_QUESTION)
                            PerformTriggeredFieldUpdate(_fc.QuestionPrompt);
                        evt = _fc.StepToNextEvent(false);
                    }
                    // That event has already been read by the inner loop; stepping back one lets
                    // the outer loop's next step land on it again instead of skipping it.
                    _fc.StepToPreviousEvent();

                    // Recording the group's name keeps the instance pass below from processing it
                    // a second time.
                    reloadedDataNames.Add(_fc.CaptionPrompt.DataName);
                    continue;
                }

                if (evt == Constants.EVENT_QUESTION)
                {
                    if (allFields || _dataNamesToReload.Contains(_fc.QuestionPrompt.DataName, StringComparer.OrdinalIgnoreCase))
                    {
                        PerformTriggeredFieldUpdate(_fc.QuestionPrompt);
                        reloadedDataNames.Add(_fc.QuestionPrompt.DataName);
                    }
                }
            }

            // Process triggers for fields that do not exist on the current screen. Answers nested in a repeat group work well here (eg. formula that relies on %output1[1]/keycode%)
            foreach (var nonExistingDataName in _dataNamesToReload.Where(d => !reloadedDataNames.Any(r => r.FastEqualsIgnoreCase(d, false))))
            {
                // Names that have no reference in the instance are skipped silently.
                var ref1 = _fc.FormDef.Instance.GetRefForDataName(nonExistingDataName);
                if (ref1 == null)
                    continue;

                _fc.FormDef.InitializeTriggerablesForDataName(nonExistingDataName);

            	// A reference that is not ambiguous points to one node, whose current value is set
            	// again so all its triggers fire.
            	if (!ref1.IsAmbiguous())
                {
                    // answer was not nested within a repeat group
					var elem1 = _fc.FormDef.Instance.ResolveReference(ref1);
                    _fc.FormDef.SetAnswerAndTriggerAll(elem1.GetValue(), ref1, elem1);
                    continue;
                }

                // answer was nested within a repeat, so loop though the repeats at the lowest level; INVALID (example): Instance/YourForm/someRepeat/anotherRepeat/thisNode
                var ref2 = ref1.GetParentRef();
                var ref3 = ref2.GetParentRef();

                var instanceElemsToUpdate = _fc.FormDef.Instance.ResolveReference(ref3).GetChildrenWithName(ref2.GetNameLast());
                foreach (var instanceElem in instanceElemsToUpdate)
                {
                    var updateElem = instanceElem.GetChild(nonExistingDataName, 0);
                    if (updateElem == null)
                        continue;

                    _fc.FormDef.SetAnswerAndTriggerAll(updateElem.GetValue(), updateElem.GetRef(), updateElem);
                }
            }
        }

        private void PerformTriggeredFieldUpdate(FormEntryPrompt prompt)
        {
            // answers from a data source are re-saved only; all others get their triggerables initialised first
            if (prompt.Question.DataSource == null)
                _fc.FormDef.InitializeTriggerables(prompt.mTreeElement.GetRef(), true);

            // Constraints are not evaluated here, so the re-save cannot raise a constraint alert,
            // and the element's observers are told it is valid.
            this.SaveAnswer(prompt.AnswerValue, prompt.FormIndex, false, forceTrigger: true);
        }

        #region Title Bar
        /// <summary>
        /// The back button is labelled as an exit, and the arrows are dropped when ShowView has
        /// hidden the matching navigation button.
        /// </summary>
        protected override void SetTitleUI()
        {
            base.SetTitleUI();
            TitleBackBtn = new UIElementConfig() { Label_Text = AppStrings.Current.Exit, Label_Style = AppConfig.Provider.Config.NavStyle };
			
            if (!PreviousBtn_Visible)
                TitleRightBtn0 = null;
			
            if (!NextBtn_Visible)
                TitleRightBtn1 = null;
        }

        /// <summary>
        /// The back button never leaves directly; ShowQuitDialog decides between going back,
        /// exiting and asking.
        /// </summary>
        public override void TitleBackBtn_Execute()
        {
            ShowQuitDialog();
        }

        public override void TitleBtn_Execute(int btnIndex)
        {
            if (btnIndex == 1)
                NextView_Execute(null);
			else
                PreviousView_Execute(null);
        }
        #endregion

        public bool IsLoaded { get; protected set; }
        /// <summary>
        /// Loads the form on the calling thread: checks the user type, creates or fetches the
        /// FormEntry, builds the controller and, when refreshView is true, shows the screen the
        /// controller starts on. Any failure ends in a critical error with IsLoaded still false.
        /// </summary>
        public void Load(bool refreshView = true)
        {
            if (Model == null)
            {
                SetBusy(false);
                SetCriticalError(AppStrings.Current.ScreenCouldNotBeFound);
                return;
            }

            // checks user is correct type to perform form
            if (Model.BaseConfig?.UserTypeReqd != null)
            {
                // The user type check applies only when the form requires a type and the user has
                // one; a user with no type passes.
                if (AppConfig.User?.Config?.UserType != null)
                {
                    if (!AppConfig.User.Config.UserType.Value.IsSameOrHigher(Model.BaseConfig.UserTypeReqd.Value))
                    {
                        SetBusy(false);
                        SetCriticalError(AppStrings.Current.UpgradeUserType);
                        return;
                    }
                }
            }

            // update form title
            this.Title = FormTitle;

            // try to establish location early (as early as possible) to prevent possible delay during skip logic calculations
            if (Model.Config.LogUserLocation)
                AppConfig.Geo.CaptureLocation(null);

            // load the html and the binary assets
            var error = string.Empty;
            try
            {
                this.InitFormEntry();
                error = LoadNRosa();
            }
            catch (Exception e)
            {
                AppConfig.Logger.Error(this, e);
                error = e.Message;
            }
            if (!string.IsNullOrEmpty(error))
            {
                SetBusy(false);
                // Example: a 350-character error shows only its first 200 characters.
                error = error.Substring(0, Math.Min(error.Length, 200));
                SetCriticalError(error);
                return;
            }

            IsLoaded = true;
            if (!refreshView)
                return;
            
            try
            {
                // load complete; take user wherever they belong
                _onLoadRestWidgets = new List<RestWidgetVM>();
                // The list is created just before the view is built because CreateWidgetVM adds
                // REST widgets to it.
                this.RefreshCurrentView(FormAnimation.Fade);
            }
            catch (Exception e)
            {
                SetBusy(false);
                // Errors raised while showing the first view are cut to 100 characters, not 200.
                error = e.Message.Substring(0, Math.Min(e.Message.Length, 100));
                SetCriticalError(error);
            }
        }

        /// <summary>
        /// Returns an empty string on success or the loader's error message when no controller
        /// could be built, in which case _fc is null.
        /// </summary>
        private string LoadNRosa()
        {
            // In your application, call this once at initialization.
            new XFormsModule().RegisterModule(); // register to read XForms

            var loader = new FormLoader();
            // A remembered instance path takes priority over the entry's own instance file.
            var instancePath = _rememberedInstancePath;
            if (String.IsNullOrEmpty(instancePath))
                instancePath = FormEntry.InstanceXmlPath;

            _fc = loader.LoadForm(Model, instancePath, _fieldParams, FormEntry.Id, FormEntry.StepResults, IsReadOnlyMode, null);
            if (_fc == null)
                return loader.ErrorMessage;

            // The language starts as "eng" and switches to the app language only when the form
            // lists it. Example: app language "fra" with form languages ["eng", "fra"] gives
            // "fra"; with ["eng"] it stays "eng".
            _fc.Language = "eng";
            if (_fc.Language != AppConfig.Language && _fc.Languages != null && _fc.Languages.Contains(AppConfig.Language))
                _fc.Language = AppConfig.Language;
            return string.Empty;
        }

        /// <summary>
        /// Sets FormEntry, creating a new entry or fetching the one for _entryGuid, and throws
        /// MissingMemberException, which Load turns into a critical error, when the entry or the
        /// printing template file is missing. An entry whose start time is a month or more in the
        /// past gets the current time instead.
        /// </summary>
        private void InitFormEntry()
        {
            // no current instance
            if (_entryGuid == default(Guid))
            {
                // create a new form entry
                FormEntry = FormEntry.New(AppConfig.Provider.Id, this.Model);
                _entryGuid = FormEntry.Id;

                // if remember answers is on, use the previous entry data, otherwise start the form fresh
                if (AppConfig.User.RememberAnswers)
                    _rememberedInstancePath = Model.RememberedInstanceXmlPath;
            }
            else
            {
                FormEntry = FormEntry.Get(_entryGuid);

                // When the entry is not found locally, the first task with an activity whose
                // outcome is this entry gets ETag "0" and is updated, and a transfer is started if
                // none is running, before the load fails.
                if (FormEntry == null)
                {
                    var tasks = Models.Task.GetTasks(true);
                    foreach (var task in tasks)
                    {
                        if (TaskActivity.GetActivities(task.Id).Any(a => a.OutcomeId == _entryGuid))
                        {
                            task.ETag = "0";
                            task.Update();
                            break;
                        }
                    }

                    if (!TransferWorker.IsRunning)
                        TransferWorker.Start(null, 3);
                    
                    throw new MissingMemberException(AppStrings.Current.MissingDataMessage);
                }

                StepResult = FormEntry.Result;
                _isExistingEntry = true;
            }

            // Check to see that the HTML file for this form exists - if not, queue up a transfer and throw an exception (don't allow download, etc.)
            if (Model.HasPrintingTemplate && !AppConfig.FileSystem.FileExists(Model.AppTemplatePath))
            {
                // The missing template case also starts a transfer when none is running before
                // failing.
                if (!TransferWorker.IsRunning)
                    TransferWorker.Start(null, 3);

                throw new MissingMemberException(AppStrings.Current.MissingDataMessage);
            }

            // Check to see that the start time is within the last month - if not, this is a corrupt entry; reset the start time
            if (this.FormEntry.StartTime <= SystemTime.UtcNow.AddMonths(-1))
                this.FormEntry.StartTime = SystemTime.UtcNow;
        }
        #region Error Context Code
        /// <summary>
        /// Adds the form id, entry id and first field parameter to the exception's data, plus a
        /// dump of the current instance when the controller has a root and no earlier call has
        /// already added one.
        /// </summary>
        public void AddContextToExceptionData(Exception e)
        {
            e.Data["FormId"] = (this.Model == null ? "null" : this.Model.Id.ToString());
            e.Data["EntryId"] = _entryGuid.ToString();
            if (_fieldParams != null && _fieldParams.Count > 0)
                e.Data["FieldParams_0"] = _fieldParams.FirstOrDefault();

            // write out the current instance document, if excpetion was not thrown in LoadForm
            if (_fc != null && _fc.Instance != null && _fc.Instance.GetRoot() != null && !e.Data.Contains("Instance"))
                e.Data["Instance"] = _fc.Instance.GetRoot().Dump();
        }
        #endregion
		
        public FormController FormController { get { return _fc; } }
		public FormEntry FormEntry { get; private set; }
		
		public string FormLogoPath
		{
		    get
			{
                return Path.Combine(FormEntry.DataDirectory, "form_logo.png");
            }
		}
		
		public bool FormLogo_Visible
		{
		    get { return AppConfig.FileSystem.FileExists(this.FormLogoPath); }
		}
		
		#region Form Menu Block
		public bool UploadForm_Visible
		{
			get{ return !IsHistoryViewMode; }
		}
		
		public bool UploadAndPrintForm_Visible
		{
			get { return !IsHistoryViewMode && Model.HasPrintingTemplate; }
		}
		#endregion
		
		#region Current View Code
        public FormAnimation CurrentAnimation { get; protected set; }
        public FormView CurrentView { get; protected set; }
		
        public bool NextBtn_Visible { get; set; }
        public bool PreviousBtn_Visible { get; set; }
		
        public bool SkipRefreshView { get; set; }
		
        /// <summary>
        /// Page tabs are enabled by the mere presence of the form attribute, whatever its value.
        /// </summary>
        public bool ShowPagesTab { get { return _fc != null && _fc.FormDef.Attributes.ContainsKey("pageTabEnabled"); } }

        /// <summary>
        /// Example: attribute "1024" gives 1024, "abc" gives 800 through the ParseIntSafe fallback,
        /// and a missing attribute or no controller also gives 800.
        /// </summary>
        public int ImgResizeTo
        {
            get
            {
                if (_fc == null || !_fc.FormDef.Attributes.ContainsKey("imgResizeTo"))
                    return 800;

                return _fc.FormDef.Attributes["imgResizeTo"].ParseIntSafe(800);
            }
        }
		
        public string ProviderLogo_ImagePath { get { return AppConfig.Provider.LogoPath; } }
        public bool ProviderLogo_Visible { get { return AppConfig.Provider.HasLogo; } }
		
        public string ProviderName_Text { get { return AppConfig.Provider.Name; } }
        /// <summary>
        /// The provider name shows only when there is no provider logo.
        /// </summary>
        public bool ProviderName_Visible { get { return !this.ProviderLogo_Visible; } }
		
        public bool StartedAtLabel_Visible { get { return IsHistoryMode; } }
        public string StartedAtLabel_Text { get { return AppStrings.Current.StartedAt; } }

        public bool StartedAt_Visible { get { return IsHistoryMode; } }
        public string StartedAt_Text { get { return FormEntry.StartTimeDisplay(); } }

        public bool CompletedAtLabel_Visible { get { return IsHistoryMode; } }
        public string CompletedAtLabel_Text { get { return AppStrings.Current.CompletedAt; } }

        public bool CompletedAt_Visible { get { return IsHistoryMode; } }
        public string CompletedAt_Text { get { return FormEntry.CompleteTimeDisplay(); } }

        public bool CompletedByLabel_Visible { get { return IsHistoryMode; } }
        public string CompletedByLabel_Text { get { return AppStrings.Current.CompletedBy; } }

        public bool CompletedBy_Visible { get { return IsHistoryMode; } }
        /// <summary>
        /// Built from the current AppConfig user's first and last names.
        /// </summary>
        public string CompletedBy_Text { get { return AppConfig.User.FirstName + " " + AppConfig.User.LastName; } }

        public string FormName_Text { get { return Title; } }
        public string FormVersion_Text { get { return AppStrings.Current.Version + " " + Model.VersionNo.ToString(); } }
		
        public string LeftRightCaption_Text { get { return AppStrings.Current.LeftRight; } }
		
        /// <summary>
        /// History view text takes priority, then an empty description for forms that do not
        /// upload, then the normal end text.
        /// </summary>
        public string EndDescription_Text
        {
            get
            {
                if (IsHistoryViewMode)
                    return AppStrings.Current.HistoryViewEndForm;

                if (Model != null && Model.Config.NoUpload)
                    return string.Empty;

                return AppStrings.Current.EndForm;
            }
        }		
        /// <summary>
        /// Forms that do not upload label the button as saving changes instead of uploading.
        /// </summary>
        public string UploadForm_Text
        {
            get
            {
                if (Model != null && Model.Config.NoUpload)
                    return AppStrings.Current.SaveChanges;

				return AppStrings.Current.Upload;
            }
        }
		
        public string UploadAndPrintForm_Text
        {
            get
            {
                if (Model != null && Model.Config.NoUpload)
                    return AppStrings.Current.SaveChangesAndPrint;

                return AppStrings.Current.UploadAndPrint;
            }
        }
		
        /// <summary>
        /// The count is 0 when InvalidFields is null.
        /// </summary>
        public string ValidationTitle_Text { get { return string.Format(AppStrings.Current.Errors, this.InvalidFields != null ? this.InvalidFields.Count : 0); } }
		public List<ValidationFail> InvalidFields { get; set; }
		
		public TableInfo CurrentTable { get; set; }

        public List<QuestionWidgetVM> CurrentWidgets { get; protected set; }
		
		public bool GroupBreadCrumb_Visible
		{
		    get { return GroupBreadCrumb_Text.Length > 0; }
		}
		
        /// <summary>
        /// Builds a breadcrumb from the group captions around the current index, stopping at the
        /// current page; a table in use shows its caption instead. repeatNo is Multiplicity + 1, so
        /// the first instance shows "#1", and captions with empty text add nothing. Example: "Site"
        /// (no repeats) then "Room" at multiplicity 1 gives "Site &gt; Room #2 &gt; ", and the
        /// final Substring removes the trailing " &gt; ".
        /// </summary>
        public string GroupBreadCrumb_Text
        {
			get
			{
				if (CurrentTable != null)
					return CurrentTable.Caption;
				
				var sb = new StringBuilder(string.Empty);
				var lastGroup = string.Empty;
                foreach (var cap in _fc.GetGroupsForCurrentIndex())
                {
					var repeatNo = cap.Multiplicity+1;
					
					lastGroup = cap.LongText;
					if (!string.IsNullOrEmpty(lastGroup))
					{
						sb.Append(lastGroup);

						if(cap.HasRepeats && repeatNo > 0)
							sb.Append(" #" + repeatNo);
					
						sb.Append(" > ");
					}
					
					if (this.FormController.CurrentPage != null && cap.FormElement.TextID == this.FormController.CurrentPage.TextID)
						break;
				}

                return sb.Length > 0 ? sb.ToString().Substring(0, sb.Length - 3) : string.Empty;
			}
        }
		
		/// <summary>
		/// Deleting is offered only when the screen is editable, the group does not forbid
		/// deleting, the current page is a repeatable group, and more instances exist than the
		/// repeat minimum.
		/// </summary>
		public bool DeleteRepeat_Visible
		{
			get
			{
                if (IsReadOnlyMode || _fc.IsIndexReadonly(_fc.FormIndex))
                    return false;

                if (_fc.LastRepeatGroup != null && _fc.LastRepeatGroup.FormElement is GroupDef && ((GroupDef)_fc.LastRepeatGroup.FormElement).DontAllowRepeatDelete)
                    return false;

                return this.FormController.CurrentPageIsRepeatableGroup && this.HasExceededMinimumRepeats();
			}
			
		}
		
        public FormStepResult StepResult { get; set; }

		
        /// <summary>
		/// Navigates to the table (group) that contains a question with a particular dataname (NOTE: This only works if there is a TABLE/GALLERY on the same screen as the dataname passed in (will not work if dataname is on another screen)
    	/// </summary>
		/// <see cref="JumpTo(String, bool)" />
        public void JumpTo(string dataname, bool createNewRepeat)
        {
            try
            {
                JumpToDataName(dataname, createNewRepeat);
            }
            catch (Exception e)
            {
                SetCriticalError(e.Message.StripSynotecMentions(), e);
            }
        }

        /// <summary>
        /// Jump tokens select start, end, next, previous or repeat navigation; any other value is
        /// searched for from the beginning of the form as a caption dataname. The current answers
        /// are saved first, with constraint checks unless the page uses end-of-form validation, and
        /// a failed save cancels the jump.
        /// </summary>
        private void JumpToDataName(string dataname, bool createNewRepeat)
        {
            var validate = _fc.CurrentPage == null || _fc.CurrentPage.ValidationMode != ValidationMode.EndOfForm;
            if (!SaveAnswersForCurrentScreen(validate))
                return;

            // The starting index is kept to return to when a search fails; the table is cleared so
            // a plain jump leaves table mode, and only the repeat tokens put it back.
            var no_bt_side = _fc.FormIndex;            
            var tempTable = this.CurrentTable;
            this.CurrentTable = null;

            if (string.IsNullOrEmpty(dataname) || dataname == Constants.JUMP_START)
            {
                JumpTo(FormIndex.CreateBeginningOfFormIndex(), false, FormAnimation.Left);
                return;
            }
			
			if (dataname == Constants.JUMP_END)
			{
                JumpTo(FormIndex.CreateEndOfFormIndex(), false, FormAnimation.Right);
                return;
            }

            if (dataname == Constants.JUMP_NEXT)
            {
                this.NextView_Execute(null);
                return;
            }

            if (dataname == Constants.JUMP_PREV)
            {
                this.PreviousView_Execute(null);
                return;
            }

            // new repeat WIP
            if (dataname == Constants.JUMP_REPEAT_NEW || dataname == Constants.JUMP_REPEAT_NEXT)
            {
                // restore the original table
                this.CurrentTable = tempTable;

                // The scan goes forward from the current position, not from the beginning, to the
                // next new-repeat prompt or, for JUMP_REPEAT_NEXT, the next existing repeat
                // instance.
                var evt = _fc.StepToNextEvent();
                while (evt != Constants.EVENT_END_OF_FORM)
                {
                    // jump when we land on the FIRST repeat group
                    if (evt == Constants.EVENT_PROMPT_NEW_REPEAT)
                    {
                        var result = HandleRepeatMinMax(true);
                        if (result == RepeatMinMaxResult.NewRepeat)
                        {
                            _beenSwiped = false;
                            this.NextView_Execute(null);
                            return;
						}
                        
                        // With no bound reached, JUMP_REPEAT_NEW adds an instance at once while
                        // JUMP_REPEAT_NEXT asks the user, and a No answer returns to the starting
                        // index.
                        if (result == RepeatMinMaxResult.None)
                        {
                            if (dataname == Constants.JUMP_REPEAT_NEW)
                            {
                                NewRepeat();
                                this.NextView_Execute(null);
                            }
                            else
                                ShowRepeatDialog(no_bt_side);
                            
                            return;
                        }
                        
						// group repeat has hit max but has been jumped to last repeat
						if (result == RepeatMinMaxResult.HitLimit)
                            JumpTo(no_bt_side, false, FormAnimation.Fade);
                        
                        return;
                    }

                    // RowIdx tracks which table row is shown, so moving to the next instance
                    // advances it by one.
                    if (dataname == Constants.JUMP_REPEAT_NEXT && evt == Constants.EVENT_REPEAT)
                    {
                        if (this.CurrentTable != null)
                            this.CurrentTable.RowIdx++;
                        
                        this.NextView_Execute(null);
                        return;
                    }

                    evt = _fc.StepToNextEvent();
                }

                // just go to the end if no repeat found (shouldn't happen)
                JumpTo(no_bt_side, false, FormAnimation.Fade);
                return;
            }
            
            // repeat prev WIP
            if (dataname == Constants.JUMP_REPEAT_PREV)
            {
                this.CurrentTable = tempTable;
				
                // At the beginning of the form there is no earlier instance, so the current screen
                // is simply redrawn.
                if (_fc.Event == Constants.EVENT_BEGINNING_OF_FORM)
                {
					// nothing to do, so jump to current
                    JumpTo(no_bt_side, false, FormAnimation.Fade);
                    return;
                }
				
				// save the current group (question no longer necessarily valid, when doing table navigation)
				var origGroup = _fc.LastRepeatGroup;
                if (origGroup == null)
					return;
				
				// Steps backward while the last repeat group keeps the same TextID; the first step
				// where its FormIndex differs is the previous instance of that repeat. Leaving the
				// repeat, a different TextID or no group, returns to the starting index instead.
				int evt = _fc.StepToPreviousEvent();
                while (evt != Constants.EVENT_BEGINNING_OF_FORM)
                {
                    var nextGroup = _fc.LastRepeatGroup;
					
					// look only for repeats
                    if (nextGroup == null || nextGroup.TextID != origGroup.TextID)
                    {
                        JumpTo(no_bt_side, false, FormAnimation.Fade);
                        return;
                    }
					
					if (!nextGroup.FormIndex.Equals(origGroup.FormIndex))
                    {
						// found prev repeat!
                        if (this.CurrentTable != null)
                            this.CurrentTable.RowIdx--;
                        
                        this.JumpTo(_fc.FormIndex, false, FormAnimation.Left);
                        return;
                    }

                    origGroup = nextGroup;

                    evt = _fc.StepToPreviousEvent();
                }
				// nothing to do but go back to the beginning (happens when user goes back too far, intending to be on next page)
				this.NextView_Execute(null);
                return;
            }

            // search forward for the question with the specified dataname as a caption

            // go to beginning of form
            _fc.JumpToIndex(FormIndex.CreateBeginningOfFormIndex());
            // success ends the loop once a match is accepted; hitRepeat lets a createNewRepeat
            // search pass over existing instances.
            var success = false;
            var hitRepeat = false;
            while (!success)
            {
                var evt = _fc.StepToNextEvent();
                if (evt == Constants.EVENT_END_OF_FORM)
                    break;

                // A question match opens its page and a new-repeat prompt match applies the
                // min/max rules. A repeat match without createNewRepeat opens that instance; with
                // it, hitRepeat turns every later match into a miss, so the search keeps going
                // until the new-repeat prompt adds an instance. Any other match, such as a group,
                // ends the loop on that event.
                if (_fc.CaptionPrompt != null && _fc.CaptionPrompt.DataName == dataname)
                {
                    success = true;
                    if (evt == Constants.EVENT_QUESTION)
                    {
						_fc.JumpToIndex(_fc.CurrentPage.FormIndex);
                        break;
                    }

                    // jump when we land on the FIRST repeat group
                    if (evt == Constants.EVENT_PROMPT_NEW_REPEAT)
                    {
                        var result = HandleRepeatMinMax(true);
                        if (result == RepeatMinMaxResult.NewRepeat)
                        {
                            _beenSwiped = false;
                            this.NextView_Execute(null);
                            return;
                        }
                        
                        if (result == RepeatMinMaxResult.None)
                        {
                            NewRepeat();
                            this.NextView_Execute(null);
                            return;
                        }

                        // group repeat has hit max but has been jumped to last repeat
                        if (result == RepeatMinMaxResult.HitLimit)
                            this.PreviousView_Execute(null);
                        
                        // stay on page
                        return;
                    }

                    if (evt == Constants.EVENT_REPEAT)
                    {
                        if (!createNewRepeat)
                        {
                            this.NextView_Execute(null);
                            return;
                        }
                        hitRepeat = true;
                    }

                    if (hitRepeat)
                        success = false;
                }
            }

            // When nothing matched, the controller is put back where it started before the view is
            // redrawn.
            if (!success)
                _fc.JumpToIndex(no_bt_side);

            RefreshCurrentView(FormAnimation.Fade);
        }
		
        /// <summary>
        /// Landing on a question moves to its containing page and stores the question's TextID in
        /// ScrollToTextID so the view can scroll to it. With validateOnLanding, a
        /// constraint-checking save runs after the view is shown.
        /// </summary>
        public void JumpTo(FormIndex index, bool validateOnLanding, FormAnimation animation)
		{
			try
			{
                if (_fc.JumpToIndex(index) == Constants.EVENT_QUESTION)
				{
                    this.ScrollToTextID = _fc.CaptionPrompt.TextID;
					_fc.JumpToIndex(_fc.CurrentPage.FormIndex);
				}
				
				RefreshCurrentView(animation);
                if (validateOnLanding)
				{
					// validate the landing page (check constraints for eg.)
					this.SaveAnswersForCurrentScreen(true);
				}
			}
			catch (Exception e)
			{
                SetCriticalError(e.Message.StripSynotecMentions(), e);
			}
        }
			
        /// <summary>
        /// Opens one row of a table by walking from the table start and counting repeat events
        /// until the count equals RowIdx. Example: RowIdx 2 matches the third repeat event (counts
        /// 0, 1, 2). A new-repeat prompt reached first applies the min/max rules: a row is added,
        /// or at the limit the user is alerted and the controller returns to where it started
        /// without redrawing.
        /// </summary>
        public void JumpToTable(TableInfo info, FormAnimation animation)
		{
			try
			{
				this.CurrentTable = info;

                // reset repeat groups
				var no_bt_side = _fc.FormIndex;
                var evt = _fc.JumpToIndex(CurrentTable.TableStart);
				var success = false;
				var repeatNumber = 0;
				while (!success && evt != Constants.EVENT_END_OF_FORM)
				{
				    if (evt == Constants.EVENT_PROMPT_NEW_REPEAT)
					{
                        var result = HandleRepeatMinMax(true);
						if (result == RepeatMinMaxResult.NewRepeat)
						{
                            success = true;
						}
                    	else if (result == RepeatMinMaxResult.None)
						{
                            NewRepeat();
                            success = true;
						}
                    	else if (result == RepeatMinMaxResult.HitLimit)
                        {                            
                            SetAlert(AppStrings.Current.RepeatLimitHit, true);
						    _fc.JumpToIndex(no_bt_side);
						    return;
						}
                    }

                    if (evt == Constants.EVENT_REPEAT)
					{
						if (this.CurrentTable.RowIdx == repeatNumber++)
                            success = true;
                    }
					
                    // The step runs once more after a match before the loop test, so the
                    // controller ends one event past the matched repeat, and RefreshCurrentView,
                    // which does not back up while a table is set, builds the view there.
                    evt = _fc.StepToNextEvent();
                }

                RefreshCurrentView(animation);
			}
			catch (Exception e)
			{
                SetCriticalError(e.Message.StripSynotecMentions(), e);
			}
        }

        /// <summary>
        /// RowIdx is set to the count before adding, selecting the new row: with 3 rows it becomes
        /// 3, the zero-based fourth row.
        /// </summary>
        public void NewRepeat()
        {
            if (this.CurrentTable != null)
                this.CurrentTable.RowIdx = _fc.LastRepeatCount;
            this._fc.NewRepeat();
        }

        /// <summary>
        /// Returns the cell texts of each page group in the table's repeat instances. The
        /// controller is restored on both return paths, and the result is empty when the table is
        /// not relevant or has no instance yet.
        /// </summary>
        public List<List<string>> GetRowsForTable(FormIndex tableIdx, int maxCols, bool isGallery = false)
        {
            var no_bt_side = _fc.FormIndex;

            // go to the table index
            int evt = _fc.JumpToIndex(tableIdx);
            var rows = new List<List<string>>();

            if (!_fc.IsIndexRelevant(tableIdx) || evt == Constants.EVENT_PROMPT_NEW_REPEAT)
            {
                _fc.JumpToIndex(no_bt_side);
                return rows;
            }

            evt = _fc.StepToNextEvent();
            while (evt != Constants.EVENT_PROMPT_NEW_REPEAT && evt != Constants.EVENT_END_OF_FORM)
            {
                var prompt = _fc.CaptionPrompt;
                if (evt == Constants.EVENT_GROUP && prompt.IsPage)
                {
                    var row = new List<string>();
                    var prompts = _fc.GetQuestionPrompts(null);
                    if (prompts != null)
                    {
                        // the first cell is an invisible 0pt column. This holds the value that tells the table row that it is selected
                        if (prompt.IsGalleryWidget)
                        {
                            // The gallery cell counts toward maxCols: with maxCols 3 a gallery row
                            // holds that cell plus at most two display columns.
                            var galleryPrompt = prompts.FirstOrDefault(p => p.ControlType == Constants.CONTROL_UPLOAD && p.AppearanceHint.FastEqualsIgnoreCase("gallery"));
                            if (galleryPrompt != null)
                                row.Add(galleryPrompt?.AnswerText ?? string.Empty);
                        }
						
                        for (var p = 0; p < prompts.Length; p++)
                        {
                            var qp = prompts[p];

                            if (qp.ControlType == Constants.CONTROL_UPLOAD && qp.AppearanceHint.FastEqualsIgnoreCase("gallery"))
								continue;
                            
                            // The limit is checked after skipped gallery uploads, so they never
                            // use up a column.
                            if (maxCols <= row.Count)
                                break;

                            if ((isGallery && GalleryWidgetVM.IsDisplayColumn(qp.FormElement as QuestionDef)) 
                                || (!isGallery && TableSectionWidgetVM.IsDisplayColumn(qp.FormElement as QuestionDef)))
                            {
                                row.Add(qp.AnswerText ?? string.Empty);
                            }
                        }

                        // Rows with no displayable cell are left out.
                        if (row.Count > 0)
                            rows.Add(row);
                    }
                }
                evt = _fc.StepToNextEvent();
            }

            _fc.JumpToIndex(no_bt_side);
            return rows;
        }


		
        /// <summary>
        /// Shows a busy indicator while geocoding and handles the reply on the UI thread. Only the
        /// first result is used, as a latitude/longitude string separated by a space; when there is
        /// none the user is alerted and resultHandler still receives null.
        /// </summary>
        public void GeocodeAddress(string addressText, Action<string> resultHandler)
        {
            SetBusy(true, AppStrings.Current.FindAddressCoords);
            AppConfig.Geo.Geocode(this.Context, addressText, r =>
            {
                Context.InvokeOnUiThread((() =>
                {
                    SetBusy(false);
                    var coordsStr = r != null && r.Count > 0 ? r[0].ToLatLonString(' ') : null;
                    if (coordsStr == null)
                        SetAlert(AppStrings.Current.FindAddressCoordsFail);

                    resultHandler(coordsStr);
                }));
            });
        }

		
        #region Confirm Exit
		/// <summary>
		/// For forms that do not upload, saving on exit counts as completing, so the current screen
		/// is validated and the entry saved as complete; other forms save it in progress. The
		/// screen exits only after a successful save.
		/// </summary>
		public void SaveAndExit()
		{
		    var isComplete = Model.Config.NoUpload;
			if (this.SaveDataToDisk(isComplete))
		   		SetExit();
		}
		
		/// <summary>
		/// Confirmation is needed in history edit mode, or for uploading forms with an entry unless
		/// the disableNoSaveConfirm attribute is true. Otherwise an entry created in this session
		/// is deleted and the screen exits at once.
		/// </summary>
		public void NoSaveAndExit()
		{
		    if (IsHistoryEditMode || (!Model.Config.NoUpload && FormEntry != null && !_fc.FormDef.GetAttributeValueBool("disableNoSaveConfirm")))
		    	this.ShowConfirmNoSaveDialog();
			else
			{
                if (FormEntry != null && !_isExistingEntry)
                    FormEntry.Delete(true);
                SetExit();
			}
		}
        #endregion
		
		/// <summary>
		/// Runs on the UI thread after the timer fires. The current screen is validated, then
		/// ValidateForm checks the form up to, but not including, the last widget on screen, and
		/// any failure switches to the validation view. The finally block frees the timer and
		/// clears the busy state and _isCompleting on every path, including a failed screen save.
		/// </summary>
		private void CompleteAndUploadInner(object state)
		{
            Context.InvokeOnUiThread(() =>
            {
                try
                {
                    var (nextView, parameters) = state as Tuple<AppView?, object[]>;
                    if (!this.SaveAnswersForCurrentScreen(true))
                        return;

                    // validate up to the widget that triggered the completion
                    var validationFails = this.ValidateForm(CurrentWidgets.Last().Model.FormIndex);
                    if (validationFails.Count > 0)
                    {
                        this.CurrentView = FormView.Validation;
                        InvalidFields = validationFails;
                        this.ResetWidgets();
                        this.ShowView(FormAnimation.Fade);
                        return;
                    }

                    this.UploadWithOptionalNavigation(nextView, parameters);
                }
                finally
                {
                    _completeTimer.Dispose();
                    _completeTimer = null;
                    this._isCompleting = false;
                    SetBusy(false);
                }
            });
		}
		
		/// <summary>
		/// A second call is ignored while a completion is pending.
		/// </summary>
		public void CompleteAndUpload(AppView? nextView = null, object[] parameters = null)
		{
            if (this._isCompleting)
                return;

            this._isCompleting = true;
            SetBusy(true, AppStrings.Current.Loading);

            // Due time 1000 ms with period Timeout.Infinite makes the timer fire exactly once, one
            // second later, while the busy indicator is showing.
            _completeTimer = new Timer(this.CompleteAndUploadInner, new Tuple<AppView?, object[]>(nextView, parameters), 1000, Timeout.Infinite);
		}
		
        #region Command Bindings
        public DelegateCommand NextView_Command { get; private set; }
        public DelegateCommand PreviousView_Command { get; private set; }
        public DelegateCommand UploadForm_Command { get; private set; }
        public DelegateCommand UploadAndPrintForm_Command { get; private set; }

        /// <summary>
        /// Moves to the next displayable screen: saves the current answers, with constraint checks
        /// unless the page uses end-of-form validation, then steps past events that do not start a
        /// new page. It does nothing while a widget waits for external data or another forward move
        /// is in progress, and at the end of the form it only clears the guard.
        /// </summary>
        public void NextView_Execute(object parameter)
        {
            Console.WriteLine("Swipe at: "+ DateTime.Now.Ticks);
            var vmWithData = FindWaitingVM();
            if (vmWithData != null && vmWithData.IsWaitingForData)
                return;

            if (_beenSwiped)
            	return;

            try
            {
                _beenSwiped = true;
                if (CurrentPromptIsQuestion)
                {
                    // A failed save returns with the guard still set, but the constraint message
                    // that SaveAnswersForCurrentScreen shows clears it.
                    var validate = _fc.CurrentPage == null || _fc.CurrentPage.ValidationMode != ValidationMode.EndOfForm;
                    if (!SaveAnswersForCurrentScreen(validate))
                        return;
					
					var vmGoto = this.FindQuestionVMOfType<StepWidgetVM>();
					
					// When the step widget reports the current step, the move goes straight to the
					// end view instead of the next page, and the controller is then stepped once.
					if (vmGoto != null && vmGoto.IsCurrentStep)
					{
						if (this.CreateView(Constants.EVENT_END_OF_FORM))
						{
							ShowView(FormAnimation.Right);
							_fc.StepToNextEvent();
						}
						
						return;
					}
                }

                // return if we're at the end
                if (_fc.Event != Constants.EVENT_END_OF_FORM)
                {
                    var evt = -1;
                    var orig_page = _fc.CurrentPage;

                    // loop until we land on a form question or the end of the form
                    while (evt != Constants.EVENT_END_OF_FORM)
                    {
                        evt = _fc.StepToNextEvent();
                        switch (evt)
                        {
                            case Constants.EVENT_END_OF_FORM:
                                if (CreateView(evt))
                                    ShowView(FormAnimation.Right);
                                return;

                            case Constants.EVENT_QUESTION:
                            {
                                // with the new table enhancement, we need to check if this caption is still within the current page, and if so, keep going
                                if (orig_page == null || _fc.CurrentPage == null || orig_page.TextID != _fc.CurrentPage.TextID)
                                {
                                    if (this.CreateView(evt))
                                        this.ShowView(FormAnimation.Right);
                                    return;
                                }
                                break;
                            }

                            case Constants.EVENT_PROMPT_NEW_REPEAT:
                                // In table mode a new-repeat prompt ends the move with nothing
                                // shown. Outside it, NewRepeat and HitLimit both take the else
                                // branch: the guard is cleared and the move restarts from the new
                                // position, entering the added instance or passing a full repeat.
                                if (this.CurrentTable != null)
                                    return;
								
                                // if we complete a repeat, we need to know if its min/max are still valid
                                if (HandleRepeatMinMax() == RepeatMinMaxResult.None)
                                    ShowRepeatDialog();
                                else
                                {
                                    _beenSwiped = false;
                                    NextView_Execute(null); // if we have an unanswered min repeat, add the repeat (prevents an empty repeat screen from appearing)
                                }
                                return;

                            case Constants.EVENT_GROUP:
                            {
                                // A group becomes a screen only when it is a field list with at
                                // least one question prompt; other groups are passed through.
                                if (_fc.IndexIsInFieldList && _fc.GetQuestionPrompts(null).Length > 0)
                                {
                                    if (this.CreateView(evt))
                                        this.ShowView(FormAnimation.Right);
                                    return;
                                }
                                break;
                            }

                            case Constants.EVENT_REPEAT_JUNCTURE:
                                AppConfig.Logger.Debug("FormEntryVM", "repeat juncture: " + _fc.FormIndex.GetReference());
                                break;

                            case Constants.EVENT_REPEAT:
                                break;

                            default:
                                AppConfig.Logger.Error(this, "Unknown EVENT type: " + evt);
                                break;
                        }
                    }
                }
                else
                    _beenSwiped = false;
            }
            catch (XPathException e)
            {
                AppConfig.Logger.Error(this, e);
                SetBusy(false);
                var error = e.Message.Substring(0, Math.Min(e.Message.Length, 100));
                SetCriticalError(error);
            }
        }

        /// <summary>
        /// Example: repeat minimum 2 gives true only from 3 instances; a missing or unparsable
        /// minimum gives 0 and so true.
        /// </summary>
        public bool HasExceededMinimumRepeats()
        {
            var repeatGroup = _fc.LastRepeatGroup;
            if (repeatGroup == null)
                return false;

            var groupDef  = repeatGroup.FormElement as GroupDef;
            if (groupDef == null)
                return false;

            var repMin = 0;
            if (groupDef.Attributes.ContainsKey(Constants.REPEAT_MIN))
                int.TryParse(groupDef.Attributes[Constants.REPEAT_MIN], out repMin);

            return repMin == 0 || _fc.LastRepeatGroupRepeatCount > repMin;
        }

	    /// <summary>
	    /// Reads repeat bounds from the group at the current index, normally a new-repeat prompt.
	    /// The minimum is checked first: min 2 with 1 instance adds one and returns NewRepeat; max
	    /// 5 with 5 instances returns HitLimit, showing an info message when asked. A bound of 0,
	    /// missing or unparsable, is ignored.
	    /// </summary>
	    private RepeatMinMaxResult HandleRepeatMinMax(bool showMaxAlert = false)
        {
            var grpDef = _fc.FormDef.GetChild(_fc.FormIndex) as GroupDef;
            var minRepeat = 0;
            var maxRepeat = 0;

            if (grpDef.Attributes.ContainsKey(Constants.REPEAT_MIN))
                int.TryParse(grpDef.Attributes[Constants.REPEAT_MIN], out minRepeat);
            if (grpDef.Attributes.ContainsKey(Constants.REPEAT_MAX))
                int.TryParse(grpDef.Attributes[Constants.REPEAT_MAX], out maxRepeat);

            if (_fc.LastRepeatCount < minRepeat && minRepeat != 0)
            {
                this.NewRepeat();
                return RepeatMinMaxResult.NewRepeat;
            }
            
            if (_fc.LastRepeatCount >= maxRepeat && maxRepeat != 0)
            {
                if (showMaxAlert)
                    SetInfoMessage(AppStrings.Current.RepeatLimitHit, false);
                
                return RepeatMinMaxResult.HitLimit;
            }
            
            return RepeatMinMaxResult.None;
        }

        /// <summary>
        /// Moves back one screen. On a normal page answers are saved without constraint checks; on
        /// a table page they are validated and a failure stops the move. From a table the user
        /// returns to the page holding the table widget.
        /// </summary>
        public void PreviousView_Execute(object parameter)
        {
            var vmWithData = FindWaitingVM();
            if (vmWithData != null && vmWithData.IsWaitingForData)
                return;

            if (CurrentPromptIsQuestion)
            {
				// filling out a table, which isn't an actual FormEntry screen; no constraints are evaluated at this point
				var isValid = this.SaveAnswersForCurrentScreen(this.CurrentTable != null);
				// for real forms
                if (CurrentTable != null && !isValid)
                    return;
            }

            if (CurrentTable != null)
            {
                // back to FormEntry from table
                var no_bt_side = CurrentTable.Widget;
				CurrentTable = null;
                JumpTo(no_bt_side, false, FormAnimation.Left);
                return;
            }

            // Remembered so the group being left is not chosen as its own previous page.
            var orig_page = _fc.CurrentPage?.FormIndex;

            if (_fc.Event != Constants.EVENT_BEGINNING_OF_FORM)
            {
                // Steps back until a question, the beginning, or a different field-list group with
                // prompts that is neither a table nor a gallery.
                var evt = _fc.StepToPreviousEvent();
                while (evt != Constants.EVENT_BEGINNING_OF_FORM &&
                    !(
						evt == Constants.EVENT_QUESTION || 
						(
							evt == Constants.EVENT_GROUP && 
							!_fc.FormIndex.Equals(orig_page) && 
							!_fc.CaptionPrompt.FormElement.IsTableWidget && 
							!_fc.CaptionPrompt.FormElement.IsGalleryWidget && 
							_fc.IndexIsInFieldList && _fc.GetQuestionPrompts(null).Length > 0
						)
					)
				)
                    evt = _fc.StepToPreviousEvent();
				

                if (CreateView(evt))
                    ShowView(FormAnimation.Left);
            }
            else
				this._beenSwiped = false;
        }

        public void UploadForm_Execute(object parameter)
        {
            UploadWithOptionalNavigation();
        }

        public void UploadAndPrintForm_Execute(object parameter)
        {
            // The print screen receives the entry id after this screen is popped.
            UploadWithOptionalNavigation(AppView.FormEntryPrint, new object[] { FormEntry.Id });
        }

        /// <summary>
        /// Saves the form as complete with validation; on success an optional redirect is
        /// registered for when this screen is popped and the screen exits, and on failure it stays
        /// open.
        /// </summary>
        public void UploadWithOptionalNavigation(AppView? nextView = null, object[] parameters = null)
        {
            AppConfig.Logger.Debug("FormEntryVM", nextView != null ? $"Completing Form and Navigating to {nextView}" : "Completing Form");
            if (this.SaveDataToDisk(true))
            {				
                if (nextView != null)
                    AppConfig.Navigation.SetRedirectOnPop(nextView.Value, parameters);
                
                SetExit();
            }
        }
        #endregion

        #region Tab enhancement
        private bool CurrentPromptIsQuestion { get { return _fc.Event == Constants.EVENT_QUESTION || _fc.Event == Constants.EVENT_GROUP; } } // terrible name, may be a questionGroup or question
        /// <summary>
        /// Example: 3 tabs on a tablet gives 3; 10 tabs on a phone gives 4; no tab list gives 0.
        /// </summary>
        public int PagesTabItemsPerScreen
        {
            get
            {
                if (PagesTab == null)
                    return 0;

                var perScreen = AppConfig.DeviceInfo.IsTablet ? 6 : 4;
                return perScreen > PagesTab.Count ? PagesTab.Count : perScreen;
            }
        }
		
        public List<UIElementConfig> PagesTab { get; set; }
        /// <summary>
        /// Rebuilds the tab list by walking the whole form: one tab per relevant field-list group
        /// or repeat, leaving out tables, galleries and non-relevant groups. The view model
        /// registers as an observer of each element so relevance changes rebuild the list, and the
        /// controller is returned to its original index at the end.
        /// </summary>
        public void SetPagesTab()
        {
            var origIdx = _fc.FormIndex;
            // The selected tab is matched on the current page's dataname, or on the table's page
            // name in table mode.
            var textId = _fc.CurrentPage == null ? null : _fc.CurrentPage.DataName;
            if (this.CurrentTable != null)
                textId = this.CurrentTable.WidgetPageName;

            if (PagesTab == null)
                PagesTab = new List<UIElementConfig>();

            PagesTab.Clear();

            // Text style and colours come from form attributes, falling back to white text and the
            // app's default colours.
            var fontStyle = _fc.FormDef.FromJsonAttribute("pageTabStyle", new ScreenDesignFontStyle { Color = "#FFFFFF" });
            var selectedColor = AppConfig.Styles.Color_DefaultBtnBg;
            if (_fc.FormDef.Attributes.ContainsKey("pageTabSelBg"))
                selectedColor = _fc.FormDef.Attributes["pageTabSelBg"];

            var bgkgrndColor = AppConfig.Styles.Color_UnSelectedBg;
            if (_fc.FormDef.Attributes.ContainsKey("pageTabBg"))
                bgkgrndColor = _fc.FormDef.Attributes["pageTabBg"];

            _fc.JumpToIndex(FormIndex.CreateBeginningOfFormIndex());
            var evt = _fc.StepToNextEvent();
            while (evt != Constants.EVENT_END_OF_FORM)
            {
                // repeat group pages cannot be tabbed, but should be skipped
                if (_fc.CaptionPrompt.FormElement.IsTableWidget || _fc.CaptionPrompt.FormElement.IsGalleryWidget)
                    evt = _fc.StepToNextEvent();
                else
                {
                    var dataname = string.Empty;

                    if (_fc.CaptionPrompt != null)
                        dataname = _fc.CaptionPrompt.DataName;

                    if ((evt == Constants.EVENT_GROUP && _fc.IndexIsInFieldList) || evt == Constants.EVENT_PROMPT_NEW_REPEAT || evt == Constants.EVENT_REPEAT)
                    {
                        var element = _fc.FormDef.Instance.GetElementForDataName(dataname);
                        if (element != null)
                            element.RegisterStateObserver(this);

                        if (element != null && !element.IsRelevant())
                        {
                            // NOTE: This may cause issues if trying to skip an entire table
                            if (evt == Constants.EVENT_GROUP)
                                evt = _fc.StepOverGroup();
                            else
                                evt = _fc.StepToNextEvent();

                            continue;
                        }

                        var text = _fc.CaptionPrompt.QuestionText;
                        if (string.IsNullOrEmpty(text))
                            text = dataname;

                        // Example: a repeat "Visit" first adds a tab with Index 1 and label
                        // "Visit"; a later repeat event for the same dataname raises Index to 2
                        // and relabels it "Visit [2]". A new-repeat prompt for an existing tab
                        // changes nothing.
                        var prevUiConfig = PagesTab.FirstOrDefault(p => p.Data == dataname);
                        if (prevUiConfig == null)
                            PagesTab.Add(new UIElementConfig { Label_Text = text, Label_Style = fontStyle, BgColor = bgkgrndColor, SelectedColor = selectedColor, Data = dataname, Index = 1, IsSelected = textId == dataname });
                        else if (evt == Constants.EVENT_REPEAT)
                        {
                            prevUiConfig.Index++;
                            prevUiConfig.Label_Text = text + " [" + prevUiConfig.Index+"]";
                        }
						
						// Groups are stepped over as a whole after their tab is handled, instead
						// of stepping into their contents.
						if (evt == Constants.EVENT_GROUP)
	                    	evt = _fc.StepOverGroup();
						else
							evt = _fc.StepToNextEvent();
						
						continue;
                    }

                    //skip question groups that are hidden from the start
                    evt = _fc.StepToNextEvent();

                }
            }
            // if no there is not a selected tab, go to the first, if coming from the start, or last if coming from the end
            if (PagesTab.Count > 0 && !PagesTab.Any(p => p.IsSelected))
            {
                // Without a matching tab, the first tab is selected when the scan started at the
                // beginning of the form, otherwise the last.
                if (origIdx.IsBeginningOfFormIndex())
                    PagesTab.First().IsSelected = true;
                else
                    PagesTab.Last().IsSelected = true;
            }
            _fc.JumpToIndex(origIdx);
        }

        public void FormElementStateChanged(NRosa.Core.Model.FormElementBase question, FormElementStateChange changeFlag)
        {
        }

        /// <summary>
        /// Only relevance changes rebuild the tabs; the "RefreshPageTabs" notification tells the
        /// view to redraw them.
        /// </summary>
        public void FormElementStateChanged(TreeElement question, FormElementStateChange changeFlag)
        {
            if (changeFlag != FormElementStateChange.Relevant)
                return;

            SetPagesTab();
            RaisePropertyChanged("RefreshPageTabs");
        }
        #endregion
		
        #region Form Interaction
        /// <summary>
        /// A delay of zero or less runs the interaction at once; a positive delay continues on the
        /// synchronization context that was current when this was called.
        /// </summary>
        public void HandleInteraction(ScreenDesignInteraction interaction, FormIndex index, Action<string> saveInteractionResult = null, int delayMilliseconds = -1)
        {
            if (delayMilliseconds <= 0)
            {
                this.HandleInteractionInternal(interaction, index, saveInteractionResult);
                return;
            }

            System.Threading.Tasks.Task.Delay(delayMilliseconds).ContinueWith(t =>
            {
                try
                {
                    this.HandleInteractionInternal(interaction, index, saveInteractionResult);
                }
                catch (ObjectDisposedException)
                {
                    // weird hack: there is a bug/crash with format-array/df/$this[1]/$this[1]/example-row/ColumnName and it appears to be related to the first repeat of example-rows not being gtg; this prevents the crash..anywaaay
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

	    /// <summary>
	    /// Dispatches by interaction type. Jump, upload, upload-and-print, save-exit and
	    /// no-save-exit first call saveInteractionResult with null. Other types get datanames in
	    /// InteractValue replaced with answers evaluated at index, on a new interaction object so
	    /// the caller's one keeps its value; geocoding then runs here, and the rest are handed to
	    /// the navigation service.
	    /// </summary>
	    protected void HandleInteractionInternal(ScreenDesignInteraction interaction, FormIndex index, Action<string> saveInteractionResult = null)
        {
            try
            {
                if (interaction.InteractionType == Synotec.Common.ServiceModel.Screens.InteractionType.JumpPage)
                {
                    var scrName = interaction.InteractScreen;
                    var createNewRepeat = false;
                    // In history view mode, or when the value does not parse, createNewRepeat
                    // stays false.
                    if (!IsHistoryViewMode && interaction.InteractValue != null)
                        bool.TryParse(interaction.InteractValue, out createNewRepeat);

                    saveInteractionResult?.Invoke(null);
                    this.JumpTo(scrName, createNewRepeat);
                    return;
                }


                if (interaction.InteractionType == Synotec.Common.ServiceModel.Screens.InteractionType.UploadForm)
                {
                    saveInteractionResult?.Invoke(null);
                    this.CompleteAndUpload();
                    return;
                }

                if (interaction.InteractionType == Synotec.Common.ServiceModel.Screens.InteractionType.UploadAndPrintForm)
                {
                    saveInteractionResult?.Invoke(null);
                    // Without a printing template the form is still completed, without printing,
                    // and the user is alerted.
                    if (this.FormEntry.FormScreen.HasPrintingTemplate)
                        this.CompleteAndUpload(AppView.FormEntryPrint, new object[] { this.FormEntry.Id });
                    else
                    {
                        this.CompleteAndUpload();
                        this.SetAlert(AppStrings.Current.CantPrintNoHtmlTemplate, true);
                    }
                    return;
                }

                if (interaction.InteractionType == Synotec.Common.ServiceModel.Screens.InteractionType.ExitSave)
                {
                    saveInteractionResult?.Invoke(null);
                    this.SaveAndExit();
                    return;
                }
                
                if (interaction.InteractionType == Synotec.Common.ServiceModel.Screens.InteractionType.ExitNoSave)
                {
                    saveInteractionResult?.Invoke(null);
                    this.NoSaveAndExit();
                    return;
                }

                if (interaction.InteractValue != null)
                {
                    interaction = new ScreenDesignInteraction
                    {
                        InteractionType = interaction.InteractionType,
                        InteractScreen = interaction.InteractScreen,
                        InteractValue = interaction.InteractValue,
                        ReloadDatanames = interaction.ReloadDatanames,
                    };
                    var formulaParam = interaction.OpensScreenWithFormulaParameter();
                    interaction.InteractValue = FormulaUtils.ReplaceDataNames(_fc.FormDef, interaction.InteractValue, index, formulaParam);
                }
				
                if (interaction.InteractionType == Synotec.Common.ServiceModel.Screens.InteractionType.GeocodeAddress)
                {
                    this.GeocodeAddress(interaction.InteractValue, saveInteractionResult);
                    return;
                }

                var questionPrompt = _fc.GetQuestionPrompt(index);
                // Names are split on commas or semicolons and trimmed later by RecalculateFields.
                // Example: "a, b;c" gives ["a", " b", "c"].
                _dataNamesToReload = interaction.ReloadDatanames.HasValue() ? interaction.ReloadDatanames.Split(',', ';').ToList() : new List<string>();
                
                // A non-null result is an error message shown as an alert; null means success, and
                // only then is the result callback invoked.
                AppConfig.Navigation.NavigateInteractionAsync(interaction, questionPrompt.QuestionText, (result) =>
                {
                    if (result != null)
                    {
                        SetAlert(result, true);
                        return;
                    }
                    
                    saveInteractionResult?.Invoke(null);
                });
            }
            catch (Exception e)
            {
                AppConfig.Logger.Error(this, e);
                SetAlert(AppStrings.Current.ActionError);
            }
        }
        #endregion
		
        /// <summary>
        /// The caption dataname and text are passed only when caption text is present; the
        /// references PopulateGallery returns are watermarked, then the view is redrawn and the
        /// external-result wait is cleared.
        /// </summary>
        private void PopulateGallery(List<string> fileNames, GalleryWidgetVM galleryVM, string captionTxt)
        {
            var watermarkedRefs = !captionTxt.HasValue()
                ? _fc.FormDef.PopulateGallery(galleryVM.Model, fileNames, null, null)
                : _fc.FormDef.PopulateGallery(galleryVM.Model, fileNames, galleryVM.CaptionDataName, captionTxt);

            galleryVM.ApplyWatermark(watermarkedRefs);
            
            RefreshCurrentView(FormAnimation.Fade);
            EvaluationContext.ClearHotData();
            AppConfig.Navigation.IsWaitingOnExternalResult = false;
        }

        /// <summary>
        /// An image capture returns one file name; other sources return a tuple of file names and a
        /// count of skipped files. Example: a tuple of 3 names and 2 gives an alert mentioning 2,
        /// then the 3 files are processed.
        /// </summary>
        private void HandleGalleryResult(AppView fromView, GalleryWidgetVM galleryVM, object result, string captionTxt = null)
        {
            if (fromView == AppView.ExtImageCapture)
            {
                var capturedFileName = result as string;
                if (capturedFileName.HasValue())
                {
                    var fileNames = galleryVM.ProcessMediaFiles(new List<string>() { capturedFileName });
                    this.PopulateGallery(fileNames, galleryVM, captionTxt);
                }
            }
            else if (result is Tuple<List<string>, int>)
            {
                var (capturedFileNames, filesSkipped) = result as Tuple<List<string>, int>;
                if (filesSkipped > 0)
                    this.SetAlert(string.Format(AppStrings.Current.MediaFilesExcluded, filesSkipped), false);

                if (!capturedFileNames.HasValues())
                    return;

                var fileNames = galleryVM.ProcessMediaFiles(capturedFileNames);
                this.PopulateGallery(fileNames, galleryVM, captionTxt);
            }
        }

        /// <summary>
        /// Routes a result from an external screen to the widget that asked for it. A waiting
        /// gallery is handled first, with an optional caption dialog. Other string results are
        /// taken as the answer when they come from map capture or name an existing file; the
        /// finally block clears hot data and the waiting flag and redraws on every non-gallery
        /// path.
        /// </summary>
        public void HandleExternalResult(AppView fromView, object result)
        {
            RaisePropertyChanged("HandlingExternalResult");
            var vmWithData = FindWaitingVM();
            var galleryVM = vmWithData as GalleryWidgetVM;
            if (galleryVM != null)
            {
                galleryVM.IsWaitingForData = false;

                if (galleryVM.IncludeGeo)
                    AppConfig.Geo.RaiseLocationCapturedAndStop();

                // No caption is asked for when the gallery does not want one or there is no
                // result.
                if (!galleryVM.ShowCaptionPopup || result == null)
                {
                    HandleGalleryResult(fromView, galleryVM, result);
                    return;
                }

                // show a dialog to get the caption text
                Dialog_Title = AppStrings.Current.Caption;
                Dialog_Message = AppStrings.Current.EnterCaption;
                Dialog_Option1 = AppStrings.Current.Ok;
                Dialog_Option2 = AppStrings.Current.Cancel;
                Dialog_Option3 = null;
                Dialog_IsInput = true;
                Dialog_OnExecute = (option, txt) =>
                {
                    this.HandleGalleryResult(fromView, galleryVM, result, txt);
                };
                ShowDialog();
                return;
            }

            try
            {
                // see if an image/audio/video has been captured, and set answers accordingly
                var resultStr = result as string;
                // Non-string results, including null, are only logged and fall through to clearing
                // the waiting widget.
                if (resultStr != null)
                {
                    // some answer types don't involve a file being saved, 
                    // such as webview html rendering, or possibly geo coordinates
                    if (fromView == AppView.MapCapture || AppConfig.FileSystem.FileExists(resultStr))
                    {
                        SetBinaryData(resultStr);
                        return;
                    }

                    SetAlert(AppStrings.Current.FileCouldNotBeRetrieved);
                    AppConfig.Logger.Error(this, "HandleExternalResult: Result file does not exist: " + result);
                }
                else
                    AppConfig.Logger.Debug("FormEntryVM", "HandleExternalResult: Null result");

                // Reached when there is no usable result: the widget stops waiting, and location
                // capture is stopped for image and gallery-media widgets that include location.
                var vmWithData2 = this.FindWaitingVM();
                if (vmWithData2 != null)
                {
                    vmWithData2.IsWaitingForData = false;
                    var vmImg = vmWithData2 as ImageWidgetVM;
                    if (vmImg != null && vmImg.IncludeGeo)
                        AppConfig.Geo.RaiseLocationCapturedAndStop();
                    
                    var vmGalleryMedia = vmWithData2 as GalleryMediaWidgetVM;
                    if (vmGalleryMedia != null && vmGalleryMedia.IncludeGeo)
                        AppConfig.Geo.RaiseLocationCapturedAndStop();
                }
            }
            finally
            {
                EvaluationContext.ClearHotData();
                AppConfig.Navigation.IsWaitingOnExternalResult = false;               
                this.RefreshCurrentView(FormAnimation.Fade);                
            }
        }

        /// <summary>
        /// Returns the first widget on screen waiting for external data. A ChoicesSuperWidgetVM has
        /// its flag cleared before being returned, so NextView_Execute and PreviousView_Execute,
        /// which recheck the flag, are not blocked by it.
        /// </summary>
        public IGetsExternalData FindWaitingVM()
        {
            if (this.CurrentWidgets == null)
                return null;

            foreach (var vm in this.CurrentWidgets)
            {
                var vmWithData = vm as IGetsExternalData;
                if (vmWithData != null && vmWithData.IsWaitingForData)
                {
                    // clear out explicit selections
                    if (vmWithData is ChoicesSuperWidgetVM)
                        ((ChoicesSuperWidgetVM)vmWithData).IsWaitingForData = false;

                    return vmWithData;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first widget of type T on screen, or null when there is none or no widgets
        /// exist yet.
        /// </summary>
        public T FindQuestionVMOfType <T>() where T : QuestionWidgetVM
        {
            if (this.CurrentWidgets == null)
                return null;

            foreach (var vm in this.CurrentWidgets)
            {
                if (vm is T)
                    return (T)vm;
            }
            return null;
        }

        /// <summary>
        /// The value goes to the waiting binary widget and the screen is autosaved without
        /// constraint checks; when no binary widget is waiting the answer is only logged.
        /// </summary>
        private void SetBinaryData(string answer)
        {
            var vmWithData = this.FindWaitingVM() as BinaryWidgetVM;
            if (vmWithData != null)
            {
                vmWithData.SetBinaryData(answer);
                this.SaveAnswersForCurrentScreen(false);
            }
            else
            {
                var e = new Exception("No Waiting VM");
                e.Data["Answer"] = answer;
                AppConfig.Logger.Error(this, e);
            }
        }

        /// <summary>
        /// Walks the form from the beginning, re-answering each question with its current value and
        /// collecting every result other than OK. It stops on reaching upToIndex without checking
        /// that question, returns an empty list in read-only mode, and restores the controller's
        /// index.
        /// </summary>
        public List<ValidationFail> ValidateForm(FormIndex upToIndex = null)
        {
            if (IsReadOnlyMode)
                return new List<ValidationFail>();

            var no_bt_side = _fc.FormIndex;

            // go to the beginning of the form
            _fc.JumpToIndex(FormIndex.CreateBeginningOfFormIndex());
            var validationFails = new List<ValidationFail>();
            while (true)
            {
                var evt = _fc.StepToNextEvent(false);
                if (evt == Constants.EVENT_END_OF_FORM)
                    break;

                // in some use cases, only the form up to a certain point should be validated 
                if (upToIndex != null && _fc.FormIndex.Equals(upToIndex))
                    break;

                if (evt == Constants.EVENT_QUESTION)
                {
                    var result = _fc.AnswerQuestion(_fc.QuestionPrompt.AnswerValue, false);
					
                    if (result != AnswerValidationResult.OK)
                    {
                        var q = _fc.QuestionPrompt.QuestionText ?? string.Empty;
                        // Example: a 60-character question on a device that is not wide becomes
                        // its first 40 characters followed by "...".
                        var limit = AppConfig.DeviceInfo.IsWide ? 80 : 40;
                        if (q.Length > limit)
                            q = q.Substring(0, limit) + "...";
						
                        validationFails.Add(new ValidationFail
						{
                            Index = _fc.FormIndex,
                            QuestionText = q,
                            ErrorMessage = GetConstraintMessage(_fc.QuestionPrompt, result, false)
                        });
                    }
                }
            }

            _fc.JumpToIndex(no_bt_side);
            return validationFails;
        }
        
        /// <summary>
        /// For a constraint violation the constraint text wins, then the invalid message, else a
        /// generic header plus the question text. Required answers use the invalid message or a
        /// header. RangeMin uses the invalid message or the repeat-minimum text formatted with the
        /// question and minimum, never with the question appended. Any other result gives a line
        /// break followed by the question text.
        /// </summary>
        private string GetConstraintMessage(FormEntryPrompt fep, AnswerValidationResult saveStatus, bool appendQuestionText = true, int repeatMinReq = 0)
        {
            var q = fep.QuestionText ?? string.Empty;
            
            string header = null;
            string message = null;
            switch (saveStatus)
            {
                case AnswerValidationResult.ConstraintViolated:
                    message = fep.ConstraintText;
                    if (string.IsNullOrEmpty(message))
                        message = fep.InvalidMessage;
                    if (string.IsNullOrEmpty(message))
                        header = AppStrings.Current.AnswerInvalid;
                    break;
                case AnswerValidationResult.RequiredButEmpty:
                    message = fep.InvalidMessage;
                    if (string.IsNullOrEmpty(message))
                        header = AppStrings.Current.AnswerRequired;
                    break;
                case AnswerValidationResult.RangeMin:
                    message = fep.InvalidMessage;
                    appendQuestionText = false;
                    if (string.IsNullOrEmpty(message))
                        header = AppStrings.Current.RepeatMinReq.FormatWith(q, repeatMinReq);
                    break;
            }


            if (!string.IsNullOrEmpty(message))
                return message;

            if (!appendQuestionText)
                return header;

            var limit = AppConfig.DeviceInfo.IsWide ? 80 : 40;
            if (q.Length > limit)
                q = q.Substring(0, limit) + "...";

            return header + "\n" + q;
        }

        /// <summary>
        /// Read-only mode returns true without saving. Without constraint checks the entry is
        /// written to disk and true returned. With them, each question widget on a question or
        /// field-list screen is saved and checked in order; the first failure focuses that widget,
        /// shows its message and returns false before anything is written to disk.
        /// </summary>
        public bool SaveAnswersForCurrentScreen(bool evaluateConstraints)
        {
            if (IsReadOnlyMode)
                return true;

            // Save constraint or required violations here (EvaluateConstraints)
            if (!evaluateConstraints)
            {
                this.FormEntry.SaveText = AppStrings.Current.AutoSaved;
                var saver = new FormSaveToDisk();
                saver.SaveForm(this, false);
                return true;
            }

            // make sure every visible widget on this screen gtg
            if (_fc.Event == Constants.EVENT_QUESTION || (_fc.Event == Constants.EVENT_GROUP && _fc.IndexIsInFieldList))
            {
                // loop through the questions
                foreach (var widgetVM in CurrentWidgets)
                {
                    var fi = widgetVM.Model.FormIndex;
                    var questionEvt = _fc.GetEvent(fi);
                    if (questionEvt == Constants.EVENT_QUESTION)
                    {
                        // save each answer as we go through them
                        var result = SaveAnswerForWidget(widgetVM, evaluateConstraints);
                        if (result == AnswerValidationResult.Error)
                            break;

                        if (evaluateConstraints && result != AnswerValidationResult.OK)
                        {
                            var repeatMinReq = 0;
                            // The minimum comes from the table's group attribute, defaulting to
                            // -1.
                            if (result == AnswerValidationResult.RangeMin)
                                repeatMinReq = (_fc.FormDef.GetChild(widgetVM.Model.TableIndex) as GroupDef).GetAttributeValueInt(Constants.REPEAT_MIN, -1);

                            widgetVM.FocusWidget();
                            this.ShowConstraintMessage(_fc.GetQuestionPrompt(fi), result, repeatMinReq);
                            return false;
                        }
                    }
                }
            }

            this.FormEntry.SaveText = AppStrings.Current.AutoSaved;
            var saver2 = new FormSaveToDisk();
            saver2.SaveForm(this, false);
            return true;
        }

        public AnswerValidationResult ValidateAnswer(FormIndex index, IAnswerData answer)
        {
            if (IsReadOnlyMode)
                return AnswerValidationResult.OK;
            return _fc.ValidateAnswer(index, answer);
        }
        
        /// <summary>
        /// The answer is stored before it is validated, so an invalid answer still reaches the
        /// instance; validation runs only when evaluateConstraints is true. An exception becomes a
        /// critical error and Error is returned.
        /// </summary>
        public AnswerValidationResult SaveAnswer(IAnswerData answer, FormIndex index, bool evaluateConstraints, bool forceTrigger = false, bool showConstraintMessage = true, bool ignoreValidationTrigger = false)
        {
            if (IsReadOnlyMode)
                return AnswerValidationResult.OK;

            try
            {
                _fc.SaveAnswer(index, answer, forceTrigger);
                var result = AnswerValidationResult.OK;
                if (evaluateConstraints)
                    result = _fc.ValidateAnswer(index, answer);
                if (!ignoreValidationTrigger)
                    this.ValidationTrigger(result, index, showConstraintMessage);
                return result;
            }
            catch (Exception e)
            {
                SetCriticalError(e.Message, e);
            }
            return AnswerValidationResult.Error;
        }

        /// <summary>
        /// SaveAnswer's own notification is suppressed and sent here with no message, leaving the
        /// message to the caller. A relevant table or gallery group also checks its row count:
        /// minimum 2 with 1 row gives RangeMin.
        /// </summary>
        private AnswerValidationResult SaveAnswerForWidget(QuestionWidgetVM widgetVM, bool evalConstraints)
        {
            var answer = widgetVM.GetAnswer();
            var fi = widgetVM.Model.FormIndex;
            var result = this.SaveAnswer(answer, fi, evalConstraints, ignoreValidationTrigger: true);

            // constraintMessage has priority over repeatMinReq (this is also bug-prone, ex: answers that don't trigger, but hold a non-relevant value)
            if (result != AnswerValidationResult.OK)
            {
                this.ValidationTrigger(result, fi, false);
                return result;
            }
            
            if (evalConstraints && widgetVM.Model.Question.ControlType == Constants.CONTROL_GROUP && widgetVM.Model.AppearanceHint != null && widgetVM.Model.AppearanceHint.In(new [] { "table", "gallery" }) && widgetVM.Model.mTreeElement.IsRelevant())
            {
                var minRepeat = (_fc.FormDef.GetChild(widgetVM.Model.TableIndex) as GroupDef)?.GetAttributeValueInt(Constants.REPEAT_MIN, -1) ?? -1;
                if (minRepeat > 0 && widgetVM.RepeatCount < minRepeat)
                    result = AnswerValidationResult.RangeMin;
            }

            ValidationTrigger(result, fi, false);
            return result;
        }

        /// <summary>
        /// Tells the instance element's observers whether the answer is valid, showing the
        /// constraint message only when asked.
        /// </summary>
        private void ValidationTrigger(AnswerValidationResult validationResult, FormIndex index, bool showConstraintMessage = true, int repeatMinReq = 0)
        {
            var elem = _fc.Instance.ResolveReference(index.GetReference());
            if (validationResult != AnswerValidationResult.OK)
            {
                elem.AlertStateObservers(FormElementStateChange.Invalid);
                if (showConstraintMessage)
                    this.ShowConstraintMessage(_fc.GetQuestionPrompt(index), validationResult, repeatMinReq);
            }
            else
                elem.AlertStateObservers(FormElementStateChange.Valid);
        }

        /// <summary>
        /// Saves the current screen, with constraint checks when completing, stores the serialised
        /// step results in ResultJsv, and writes the entry with FormSaveToDisk. An empty SaveText
        /// marks an explicit save, where the autosave paths set the auto-saved text.
        /// </summary>
        private bool SaveDataToDisk(bool isComplete)
        {
            if (!this.SaveAnswersForCurrentScreen(isComplete))
                return false;

            // serialise the step results
            if (StepResult != null)
                FormEntry.ResultJsv = StepResult.SerializeToString();

            SetBusy(true, AppStrings.Current.Saving);
            this.FormEntry.SaveText = string.Empty;
            var saver = new FormSaveToDisk();
            var result = saver.SaveForm(this, isComplete);
            SetBusy(false);

            switch (result)
            {
                // SAVED means saved; SAVE_ERROR means the save failed. Any other code also returns
                // false, with no message.
                case FormSaveToDisk.SAVED:
                    // Completed entries of uploading forms report that they will upload; every
                    // other successful save reports saved.
                    if (isComplete && !Model.Config.NoUpload)
                        SetInfoMessage(AppStrings.Current.DataWillUpload);
                    else
                        SetInfoMessage(AppStrings.Current.Saved);
                    return true;

                case FormSaveToDisk.SAVE_ERROR:
                    SetAlert(AppStrings.Current.SaveError);
                    return false;
            }

            return false;
        }


        /// <summary>
        /// Clears the swipe guard so the user can move on again after correcting the answer.
        /// </summary>
        public void ShowConstraintMessage(FormEntryPrompt fep, AnswerValidationResult saveStatus, int repeatMinReq = 0)
        {
            var message = this.GetConstraintMessage(fep, saveStatus, repeatMinReq: repeatMinReq);
            SetAlert(message);
            this._beenSwiped = false;
        }

        /// <summary>
        /// Does nothing while another dialog is showing; in read-only mode no instance can be
        /// added, so the form moves forward instead. Wording depends on whether instances already
        /// exist. Yes adds an instance and moves forward; No jumps back to jumpBackToOnNo when
        /// given, otherwise moves forward past the repeat.
        /// </summary>
        public void ShowRepeatDialog(FormIndex jumpBackToOnNo = null)
        {
            if (this.Dialog_Visible)
                return;

            _beenSwiped = false;
            if (IsReadOnlyMode)
            {
                this.NextView_Execute(null);
                return;
            }

            var title = string.Empty;
            var message = string.Empty;
            if (_fc.LastRepeatCount > 0)
            {
                title = string.IsNullOrEmpty(_fc.LastGroupText) ? AppStrings.Current.AddGroup : string.Format(AppStrings.Current.AddGroupTitle, _fc.LastGroupText);
                message = string.IsNullOrEmpty(_fc.LastGroupText) ? AppStrings.Current.AddAnother : string.Format(AppStrings.Current.AddAnotherMessage, _fc.LastGroupText);
            }
            else
            {
                title = string.IsNullOrEmpty(_fc.LastGroupText) ? AppStrings.Current.AddGroup : string.Format(AppStrings.Current.AddGroupTitle, _fc.LastGroupText);
                message = string.IsNullOrEmpty(_fc.LastGroupText) ? AppStrings.Current.AddGroup : string.Format(AppStrings.Current.AddGroupMessage, _fc.LastGroupText);
            }

            Dialog_Title = title;
            Dialog_Message = message;
            Dialog_Option1 = AppStrings.Current.Yes;
            Dialog_Option2 = AppStrings.Current.No;
            Dialog_Option3 = null;
            Dialog_OnExecute = (option, txt) =>
            {
                // yes, add another
                if (option == 0)
                {
                    try
                    {
                        NewRepeat();
                        NextView_Execute(null);
                    }
                    catch (Exception e)
                    {
                        SetCriticalError(e.Message, e);
                    }
                }
                else
                {
                    if (jumpBackToOnNo != null)
                    {
                        _fc.JumpToIndex(jumpBackToOnNo);
                        this.RefreshCurrentView(FormAnimation.Fade);
                    }
                    else
                        this.NextView_Execute(null);
                }
            };
            ShowDialog();
        }

        /// <summary>
        /// Yes deletes the current repeat instance and moves back, and a failed delete becomes a
        /// critical error with no move; No just redraws the screen.
        /// </summary>
        public void ShowDeleteRepeatDialog()
        {
            if (this.Dialog_Visible)
                return;

            _beenSwiped = false;
			var title = string.IsNullOrEmpty(_fc.LastGroupText) ? AppStrings.Current.DeleteRepeat : string.Format(AppStrings.Current.DeleteGroupTitle, _fc.LastGroupText);
            Dialog_Title = title;
            Dialog_Message = null;
            Dialog_Option1 = AppStrings.Current.Yes;
            Dialog_Option2 = AppStrings.Current.No;
            Dialog_Option3 = null;
            Dialog_OnExecute = (option, txt) =>
            {
                // yes, delete the repeat group
                if (option == 0)
                {
                    try
                    {
                        _fc.DeleteRepeat();
                    }
                    catch (Exception e)
                    {
                        SetCriticalError(e.Message, e);
                        return;
                    }
                    this.PreviousView_Execute(null);
                }
                else
                    this.RefreshCurrentView(FormAnimation.Fade);
            };
            ShowDialog();
        }
		
        #region Clear Dialog
        public string Clear_OptionAnswer { get { return AppStrings.Current.ClearAnswer; } }
        public string Clear_OptionRepeat { get { return AppStrings.Current.DeleteRepeat; } }
        public bool Clear_OptionRepeat_Visible { get { return _fc.CurrentPageIsRepeatableGroup; } }
        public string Clear_OptionCancel { get { return AppStrings.Current.Cancel; } }
        public DelegateCommand Clear_Command { get; private set; }
        public bool Clear_Visible { get; private set; }

		/// <summary>
		/// parameter is either a widget whose answer is cleared, or a bool where true deletes the
		/// current repeat instance and moves back.
		/// </summary>
		public void Clear_Execute(object parameter)
		{
            if (parameter is QuestionWidgetVM)
                ((QuestionWidgetVM)parameter).ClearAnswer();
            else
            {
                bool deleteRpt = (bool)parameter;
                if (deleteRpt)
                {
                    _fc.DeleteRepeat();
                    PreviousView_Execute(null);
                }
            }			
		}
        #endregion
		
        #region Confirm Exit Dialog
		/// <summary>
		/// Checked in order: an open dialog or no model does nothing; history view goes back;
		/// history edit goes through NoSaveAndExit; forms ignoring in-progress entries exit,
		/// deleting the entry unless it belongs to a task. Otherwise the user picks save and exit,
		/// exit without saving, or Cancel, which does nothing.
		/// </summary>
		public void ShowQuitDialog()
		{
		    if (this.Dialog_Visible || Model == null)
		   		return;
			
			if (IsHistoryViewMode)
			{
			   AppConfig.Navigation.QueueGoBack();
			   return;
			}

		    if (IsHistoryEditMode)
		    {
		    	NoSaveAndExit();
		    	return;
		    }

			if (Model.Config.IgnoreInProgressEntries)
			{
				if (FormEntry.TaskId == Guid.Empty)
					FormEntry.Delete(true);
				
				SetExit();
				return;
			}
			
            _beenSwiped = false;
            Dialog_Title = string.Format(AppStrings.Current.Quit, this.Title);
            Dialog_Message = null;
            Dialog_Option1 = AppStrings.Current.SaveAndExit;
            Dialog_Option2 = AppStrings.Current.ExitWithoutSaving;
            Dialog_Option3 = AppStrings.Current.Cancel;
            Dialog_OnExecute = (option, txt) =>
            {
                switch (option)
                {
                    case 0: SaveAndExit(); break;
                    case 1: NoSaveAndExit(); break;
                }
            };
            ShowDialog();
        }
        
		/// <summary>
		/// Only option 0 exits, deleting the entry only when it was created in this session.
		/// </summary>
		public void ShowConfirmNoSaveDialog()
        {
            Dialog_Title = IsHistoryEditMode ? AppStrings.Current.ConfirmHistoryExit : AppStrings.Current.ConfirmExit;
            Dialog_Message = IsHistoryEditMode ? AppStrings.Current.ConfirmExitHistoryMessage : AppStrings.Current.ConfirmExitMessage;
            Dialog_Option1 = AppStrings.Current.YesExit;
            Dialog_Option2 = AppStrings.Current.Cancel;
            Dialog_Option3 = null;
            Dialog_OnExecute = (option, txt) =>
            {
                // exit the form
                if (option == 0)
                {
                    if (FormEntry != null && !_isExistingEntry)
                        FormEntry.Delete(true);
                    SetExit();
                }
            };
            ShowDialog();
        }
		#endregion
		
        #region Commands
        #region MenuLanguages
        public string MenuLanguages_Text { get { return AppStrings.Current.Languages; } }
        public bool MenuLanguages_Enabled { get { return true; } }
        public DelegateCommand MenuLanguages_Command { get; private set; }
		
        #endregion
		
        #region MenuOverview

        public string MenuOverview_Text { get { return AppStrings.Current.Overview; } }
        public DelegateCommand MenuOverview_Command { get; private set; }

        #endregion
		
        #region MenuSave

        public string MenuSave_Text { get { return AppStrings.Current.Save; } }
        public DelegateCommand MenuSave_Command { get; private set; }
        #endregion
		
        public void MenuLanguages_Execute(object parameter)
		{
			this.Languages_Visible = true;
			this.RaisePropertyChanged("Languages_Visible");
		}
		
		public void MenuOverview_Execute(object parameter)
		{
		}
				
		public void MenuSave_Execute(object parameter)
		{
			this.SaveDataToDisk(false);
		}
        #endregion

        #region Languages
        public string Languages_Title { get { return AppStrings.Current.ChangeLanguage; } }
        /// <summary>
        /// A single default entry is listed when the form has no languages.
        /// </summary>
        public string[] Languages_List { get { return _fc.Languages ?? new[] { AppStrings.Current.Default }; } }
        /// <summary>
        /// Example: languages ["eng", "fra"] with current "fra" gives 1; no languages or no match
        /// gives -1.
        /// </summary>
        public int Languages_SelectedPosition
        {
            get
            {
                if (_fc.Languages == null)
                    return -1;

                for (var i = 0; i < _fc.Languages.Length; i++)
                {
                    if (_fc.Languages[i] == _fc.Language)
                        return i;
                }
                return -1;
            }
        }

        public string Languages_OptionCancel { get { return AppStrings.Current.Cancel; } }
        public bool Languages_Visible { get; private set; }
        public DelegateCommand Languages_Command { get; private set; }

        /// <summary>
        /// Position -1 or the current position changes nothing; otherwise the choice is stored as
        /// the model's preference and set on the controller. Answers are autosaved without
        /// constraint checks before the screen is redrawn in the chosen language.
        /// </summary>
        public void Languages_Execute(object parameter)
        {
            this.Languages_Visible = false;
            var position = (int)parameter;
            if (_fc.Languages != null && (position != -1 && position != this.Languages_SelectedPosition))
            {
                Model.Config.LanguagePref = _fc.Languages[position];
                Model.Update();
                _fc.Language = _fc.Languages[position];
            }
			
			if (CurrentPromptIsQuestion)
				this.SaveAnswersForCurrentScreen(false);
			
			RefreshCurrentView(FormAnimation.Fade);
        }
        #endregion
		
        #endregion
		
        public string ScrollToTextID { get; set; }

        #region Management methods
        /// <summary>
        /// Outside a table, steps back past events that cannot be shown, such as new-repeat
        /// prompts, repeat markers and groups that are not field lists, so the view is built on the
        /// last displayable event.
        /// </summary>
        public virtual void RefreshCurrentView(FormAnimation animation = FormAnimation.Fade)
        {
            var idx = _fc.Event;

            // special case for tag calcs - if a question was answered, this could be where the focus will land
            // some questions are hidden (non-relevant),  but _fc.StepToNextEvent() returns them; back up until we hit the last gtg question
            if (CurrentTable == null)
            {
                while (idx == Constants.EVENT_PROMPT_NEW_REPEAT ||
                       (idx == Constants.EVENT_GROUP && !_fc.IndexIsInFieldList) ||
                       idx == Constants.EVENT_REPEAT)
                {
                    idx = _fc.StepToPreviousEvent();
                }
            }

            if (CreateView(idx))
                ShowView(animation);
        }
		
		/// <summary>
		/// Button rules in priority order: the disableNav attribute hides both; end, validation and
		/// table views show only Previous; the start view, or the first page when the splash is
		/// hidden, shows only Next; every other screen shows both.
		/// </summary>
		public void ShowView(FormAnimation animationType)
		{
		    this.Dialog_Visible = false;
		    this._beenSwiped = false;
            this.CurrentAnimation = animationType;
			
			if (this._fc.FormDef.Attributes.ContainsKey("disableNav"))
			{
				this.NextBtn_Visible = false;
				this.PreviousBtn_Visible = false;
			}
            else if (this.CurrentView == FormView.End || this.CurrentView == FormView.Validation || CurrentTable != null)
            {
                this.NextBtn_Visible = false;
                this.PreviousBtn_Visible = true;
            }
            else if (this.CurrentView == FormView.Start || (this.Model.Config.HideSplash && _fc.FormIndex.Equals(this._firstQuestionIndex)))
            {
                this.NextBtn_Visible = true;
                this.PreviousBtn_Visible = false;
            }
            else
            {
                this.NextBtn_Visible = true;
                this.PreviousBtn_Visible = true;
            }

            SetTitleUI();
            if (this.ShowPagesTab)
                this.SetPagesTab();

            RaisePropertyChanged("CurrentView");
            base.SetBusy(false, null, true);
			
			// first question screen (could be gallery/table screen), initialise the rest widgets on this screen
			if (!_isRestInitialized && this.CurrentView != FormView.Start)
            {
                // REST requests queued while widgets were created run once, after the first screen
                // that is not the start view.
                foreach (var vm in _onLoadRestWidgets)
				{
                    vm.TryExecuteRequest();
                }
					
                _onLoadRestWidgets.Clear();
                _isRestInitialized = true;
            }
			
			//  check to see if this screen has auto-read nfc
			foreach (var vm in this.CurrentWidgets)
			{
				// Only the first inline NFC widget on the screen starts reading.
				var nfcVm = vm as NFCWidgetVM;
				if (nfcVm == null || !nfcVm.ReadInline)
					continue;
				
				nfcVm.ReadTag_Execute(null);
                break;
			}
        }
		
		/// <summary>
		/// Sets CurrentView and CurrentWidgets for evt and returns whether the caller should show
		/// it; false comes from a repeat prompt handled before the first page or from an exception
		/// turned into a critical error.
		/// </summary>
		private bool CreateView(int evt)
		{
			try
			{
                // In history edit mode, or when the splash is hidden, a beginning-of-form event is
                // replaced by stepping forward to the first question, the end, or a field-list
                // group with prompts; _firstQuestionIndex ends on that landing index.
                if (IsHistoryEditMode || this.Model.Config.HideSplash)
				{
                    if (evt == Constants.EVENT_BEGINNING_OF_FORM)
					{
                        evt = -1;
                        while (evt != Constants.EVENT_END_OF_FORM)
						{
                            evt = this._fc.StepToNextEvent();
                            _firstQuestionIndex = _fc.FormIndex;

                            // break when we hit an actual question, ignore captions (table/gallery displays), and show a repeat dialog if we land on one (since the first page repeats look/act weird
                            if (evt == Constants.EVENT_QUESTION || evt == Constants.EVENT_END_OF_FORM || (evt == Constants.EVENT_GROUP && _fc.IndexIsInFieldList && _fc.GetQuestionPrompts(null).Length > 0))
                                break;

                            // A repeat prompt before the first page opens the repeat dialog or
                            // adds an instance and moves on, and the caller shows nothing for this
                            // call.
                            if (evt == Constants.EVENT_PROMPT_NEW_REPEAT)
							{
                                if (HandleRepeatMinMax() == RepeatMinMaxResult.None)
                                    this.ShowRepeatDialog();
								else
                                {
                                    NextView_Execute(null); // if we have an unanswered min repeat, add the repeat (prevents an empty repeat screen from appearing)
                                }
                                return false;
                            }
                        }
                    }
                }

                // try to find a stepper to jump on after view done being created
                var vmGoto = this.FindQuestionVMOfType<StepWidgetVM>();

                // Taken before ResetWidgets disposes the current widgets: when a step widget is
                // the current step, end-of-form validation stops at the last widget's index.
                var fi = vmGoto != null && vmGoto.IsCurrentStep ? CurrentWidgets.Last().Model.FormIndex : null;

                this.ResetWidgets();
				
                switch (evt)
            	{
                	case Constants.EVENT_BEGINNING_OF_FORM: // BEGIN
                    	this.CurrentView = FormView.Start;
                    	break;

                	case Constants.EVENT_END_OF_FORM: // END
                    	var validationFails = this.ValidateForm(fi);
                    	if (validationFails.Count > 0)
                    	{
                        	this.CurrentView = FormView.Validation;
                        	InvalidFields = validationFails;
                    	}
                    	else
                        	this.CurrentView = FormView.End;
                    	break;

                	case Constants.EVENT_QUESTION:
                    case Constants.EVENT_GROUP:
                    	this.CurrentView = FormView.Entry;
                    	// Prompts for which CreateWidgetVM returns null get no widget.
                    	foreach (var fep in _fc.GetQuestionPrompts(null))
                    	{
                        	var widgetVM = CreateWidgetVM(fep);
                        	if (widgetVM != null)
                            	CurrentWidgets.Add(widgetVM);
                    	}
                    	break;

                	default:
                    	AppConfig.Logger.Error(this, "Attempted to create a view for unsupported event: " + evt);
                    	this.CurrentView = FormView.Start;
                    	break;
            	}
            	return true;
        	}
        	catch (Exception e)
        	{
            	this.SetCriticalError(e.Message, e);
            	return false;
        	}
        }

        /// <summary>
        /// Chooses the widget view model from the control type, then the data type or appearance;
        /// text appearances are compared ignoring case while the inline barcode appearance must
        /// match exactly. Unmatched cases fall back to a string widget.
        /// </summary>
        private QuestionWidgetVM CreateWidgetVM(FormEntryPrompt fep)
        {
            var appearance = fep.AppearanceHint ?? string.Empty;
            switch(fep.ControlType)
            {
                case Constants.CONTROL_INPUT: //Prompt free entry
                {
                    switch(fep.DataType)
                    {					
                        case Constants.DATATYPE_DATETIME:
                            return new DateTimeWidgetVM(fep, this);
						
                        case Constants.DATATYPE_DATE:
                            return new DateWidgetVM(fep, this);
						
                        case Constants.DATATYPE_TIME:
                            return new TimeWidgetVM(fep, this);
						
                        case Constants.DATATYPE_DECIMAL:
                            return new DecimalWidgetVM(fep, this);

                        // Barcode values use the integer widget.
                        case Constants.DATATYPE_INT:
                        case Constants.DATATYPE_BARCODE:
                            return new IntegerWidgetVM(fep, this);
                        
                        case Constants.DATATYPE_GEOPOINT:
                            return new GeoPointWidgetVM(fep, this);

                        case Constants.DATATYPE_BARCODESCAN:
                            if (appearance.Equals(Constants.APPEARANCE_INLINE))
                                return new BarcodeInlineWidgetVM(fep, this);
                            return new BarcodeCaptureWidgetVM(fep, this);

                        case Constants.DATATYPE_TEXT: 
                            if (appearance.Equals(Constants.APPEARANCE_NUMBERS, StringComparison.CurrentCultureIgnoreCase))
                                return new IntegerWidgetVM(fep, this);
                            if (appearance.Equals(Constants.APPEARANCE_NFC, StringComparison.CurrentCultureIgnoreCase))
                                return new NFCWidgetVM(fep, this);						
                            if (appearance.Equals(Constants.APPEARANCE_STEP, StringComparison.CurrentCultureIgnoreCase))
                                return new StepWidgetVM(fep, this);
							if (appearance.Equals(Constants.APPEARANCE_ACTION, StringComparison.CurrentCultureIgnoreCase))
								return new ActionWidgetVM(fep, this);
							if (appearance.Equals(Constants.APPEARANCE_REST, StringComparison.CurrentCultureIgnoreCase))
							{
                                var restVm = new RestWidgetVM(fep, this);
								// do this later in ShowView/CreateView/whereever so that the view has a chance to create (to make sure we see if there is a HTML img before downloading the restVM img response and adjusting the aspect ratio of the answer area)
                                if (restVm.Event == Constants.EVENT_BEGINNING_OF_FORM)
                                    _onLoadRestWidgets.Add(restVm);
                                return restVm;
                            }
							if (appearance.Equals(Constants.APPEARANCE_OCR, StringComparison.CurrentCultureIgnoreCase))
                                return new OCRWidgetVM(fep, this);
							// possibly other unsupported text types: search//geo/
                            return new StringWidgetVM(fep, this);
                        default:
                            return new StringWidgetVM(fep, this);
                    }
                }

                case Constants.CONTROL_UPLOAD:			
                    if (appearance != null)
                    {
                        if (appearance.Equals(Constants.APPEARANCE_GALLERY, StringComparison.CurrentCultureIgnoreCase))
                            return new GalleryMediaWidgetVM(fep, this);
                        if (appearance.Equals(Constants.APPEARANCE_SKETCH, StringComparison.CurrentCultureIgnoreCase))
                            return new SketchWidgetVM(fep, this);
                        if (appearance.Equals(Constants.APPEARANCE_SIGNATURE, StringComparison.CurrentCultureIgnoreCase))
                            return new SignatureWidgetVM(fep, this);
                    }
                    // An upload with no matching appearance becomes an image widget.
                    return new ImageWidgetVM(fep, this);

                case Constants.CONTROL_AUDIO_CAPTURE:
                    return new AudioWidgetVM(fep, this);

                case Constants.CONTROL_VIDEO_CAPTURE: // video  
                    return new VideoWidgetVM(fep, this);
				
                case Constants.CONTROL_FILE_CAPTURE: // file  
                    return new FileWidgetVM(fep, this);
				
                case Constants.CONTROL_SELECT_ONE: // single
                    if (appearance != null && appearance.Equals(Constants.APPEARANCE_DATASOURCE))
                    {
                        var selectChoices = fep.SelectChoices;
                        return null;
                    }

                    return new ChoicesSuperWidgetVM(fep, this, false);

                case Constants.CONTROL_SELECT_MULTI: // multiple
                    return new ChoicesSuperWidgetVM(fep, this, true);

                case Constants.CONTROL_GROUP: // group
                    if (appearance != null)
                    {
                        if (appearance.Equals(Constants.APPEARANCE_TABLE, StringComparison.CurrentCultureIgnoreCase))
                            return new TableSectionWidgetVM(fep, this);	
                        if (appearance.Equals(Constants.APPEARANCE_GALLERY, StringComparison.CurrentCultureIgnoreCase))
                            return new GalleryWidgetVM(fep, this);
                    }

                    return new SectionWidgetVM(fep, this);

                default: // everythng else (input)
                    return new StringWidgetVM(fep, this);
            }
        }
        /// <summary>
        /// Existing widgets are disposed before the list is replaced, so widgets from the previous
        /// screen are not left alive.
        /// </summary>
        private void ResetWidgets()
        {
            if (this.CurrentWidgets != null)
            {
                foreach (var w in this.CurrentWidgets)
                    w.Dispose();
            }

            this.CurrentWidgets = new List<QuestionWidgetVM>();
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Widgets are disposed and the entry, model and controller references dropped before the
        /// base class disposes.
        /// </summary>
        public override void Dispose()
        {
            this.ResetWidgets();
            this.FormEntry = null;
            this.Model = null;
            this._fc = null;

            base.Dispose();
        }
        #endregion

        #region Stringify Methods
        /// <summary>
        /// Example output: "FormVM: Def=Title[id], PId=provider id, Curr=first question text", with
        /// empty parts when there is no model or widget.
        /// </summary>
        public override string ToString()
        {
            var str = string.Empty;

            if (this.CurrentWidgets != null && this.CurrentWidgets.Count > 0 && this.CurrentWidgets[0].Model != null)
                str = this.CurrentWidgets[0].Model.QuestionText;

            return string.Format(
                "FormVM: Def={0}[{1}], PId={2}, Curr={3}", 
                this.Model != null ? this.Title : string.Empty, 
                this.Model != null ? this.Model.Id.ToString() : string.Empty, 
                this.Model != null ? this.Model.ProviderId.ToString() : string.Empty, 
                str);
        }
        #endregion

        /// <summary>
        /// Outcomes of HandleRepeatMinMax: NewRepeat when an instance was added to reach the
        /// minimum, HitLimit at the maximum, None when neither bound applies.
        /// </summary>
        private enum RepeatMinMaxResult
        {
            NewRepeat,
            HitLimit,
            None
        }
    }
}

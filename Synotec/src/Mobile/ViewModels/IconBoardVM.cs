/*
 * Builds the display data for an icon board screen: a grid of icon rows, a tray of icons, a task
 * summary and the title bar. Initialise loads the screen by key and fixes the title bar button
 * text. OnResume fetches the latest screen and splits its layout controls into icon and tray
 * lists. It may append automatic icons, fill in a default background colour, then call CreateUI to
 * turn the lists into UIElementConfig items. A tap passes an item's Index back to Icons_Execute or
 * TrayIcons_Execute, which looks up that position in the same list and runs its interaction.
 * Indexes stay valid only until the next OnResume replaces the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Common;
using Synotec.Mobile.Abstraction;

namespace Synotec.Mobile.ViewModels
{
    /// <summary>
    /// One row of a repeated table section; Caption shows the row's position, or a "new" marker
    /// when RowIdx is past the last existing row.
    /// </summary>
    public class TableInfo
    {
        public NRosa.Core.Model.FormIndex Widget { get; set; }

        public string WidgetPageName { get; set; }

        public NRosa.Core.Model.FormIndex TableStart { get; set; }

        public string TableTitle { get; set; }

        public int RowCount { get; set; }

        public int RowIdx { get; set; }

        public string Caption
        {
            get
            {
                string title = TableTitle ?? string.Empty;
                // Example: with RowCount 3, RowIdx 2 gives "Title (3/3)", while RowIdx 3 gives 4 >
                // 3 and so "Title - " plus the uppercased New string; RowCount 0 with RowIdx 0
                // also yields the new form.
                if (RowIdx + 1 > RowCount)
                {
                    return title + " - " + AppStrings.Current.New.ToUpper();
                }
                return string.Format("{0} ({1}/{2})", title, RowIdx + 1, RowCount);
            }
        }
    }

    /// <summary>
    /// Pairs the form index of a failing question with its text and the error to show.
    /// </summary>
    public class ValidationFail
    {
        public NRosa.Core.Model.FormIndex Index { get; set; }

        public string QuestionText { get; set; }

        public string ErrorMessage { get; set; }
    }

    public class IconBoardVM : ScreenViewModelBase<IconBoardScreen>
    {

        /// <summary>
        /// Starts as an empty list so bindings have something to read before the first
        /// CreateTrayIcons replaces it.
        /// </summary>
        public List<UIElementConfig> TrayIcons { get; set; } = new List<UIElementConfig>();

        /// <summary>
        /// Design controls behind the grid and tray; UIElementConfig.Index values point into these
        /// lists, so they must not change between building the UI and handling a tap.
        /// </summary>
        private List<IconBoardDesignControl> _iconControls;
        private List<IconBoardDesignControl> _trayControls;

        public IconBoardVM()
        {
            Icons_Command = new DelegateCommand(Icons_Execute);
            Tasks_Command = new DelegateCommand(Tasks_Execute);
        }

        public override void Initialise(params object[] parameters)
        {
            base.Initialise(parameters);
            Model = null;
            // parameters[0] must be a boxed Guid or the cast throws; Guid.Empty leaves Model null,
            // which also leaves the title bar null and so turns on automatic icons.
            Guid screenKey = (Guid)parameters[0];
            if (screenKey != Guid.Empty)
            {
                Model = Screen.Get<IconBoardScreen>(screenKey);
            }

            // Each title button's text is evaluated once against _evalContext and stored as its
            // default text.
            _titleBar = Model != null ? Model.Layout.GetTitleBar() : null;
            if (_titleBar != null)
            {
                if (_titleBar.TitleLeftBtn0 != null)
                {
                    _titleBar.TitleLeftBtn0.Title.SetDefaultText(_titleBar.TitleLeftBtn0.GetTitleText(_evalContext));
                }
                if (_titleBar.TitleRightBtn0 != null)
                {
                    _titleBar.TitleRightBtn0.Title.SetDefaultText(_titleBar.TitleRightBtn0.GetTitleText(_evalContext));
                }
                if (_titleBar.TitleRightBtn1 != null)
                {
                    _titleBar.TitleRightBtn1.Title.SetDefaultText(_titleBar.TitleRightBtn1.GetTitleText(_evalContext));
                }
            }
            SetTitleBar();
        }

        /// <summary>
        /// The logo shows if the base class enables it or the screen's title bar asks for it.
        /// </summary>
        public override bool TitleLogoEnabled => base.TitleLogoEnabled || (_titleBar != null && _titleBar.ShowLogo);

        public override bool Reload(bool callerIsBackground, bool force)
        {
            // If the base reload declines, nothing is rebuilt and no change is raised.
            if (!base.Reload(callerIsBackground, force))
            {
                return false;
            }
            // The lists are rebuilt before "Reload" is raised so listeners read fresh data.
            OnResume();
            RaisePropertyChanged("Reload");
            return true;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (Model != null)
            {
                // Fetches the latest version by ScreenKey so edits made after Initialise are
                // picked up.
                Model = Screen.GetLatest<IconBoardScreen>(Model.ScreenKey);
            }
            // Reset first so that a missing model or layout gives empty lists rather than the
            // previous ones.
            _iconControls = new List<IconBoardDesignControl>();
            _trayControls = new List<IconBoardDesignControl>();

            if (Model?.Layout != null)
            {
                _iconControls = Model.Layout.Controls.Where(w => w.Type == IconBoardControlType.iconItem).ToList();
                _trayControls = Model.Layout.Controls.Where(w => w.Type == IconBoardControlType.trayItem).ToList();
            }

            // dynamic icons
            if (_titleBar == null || _titleBar.AutoIcons)
            {
                // Automatic icons run when there is no title bar or it has AutoIcons set; they are
                // appended after the layout icons, so their indexes follow the layout ones.
                // Guid.Empty is passed when there is no model.
                List<IconBoardDesignControl> iconControlsTemplates = Screen.GetAllAsIcons(Model != null ? Model.Id : Guid.Empty);
                _iconControls.AddRange(iconControlsTemplates);

                List<IconBoardDesignControl> iconControlsDocDefs = DocDefinition.GetAllAsIcons();
                _iconControls.AddRange(iconControlsDocDefs);

            }

            // BackCompat runs first so IconBtn exists before BgColor is read; an empty or
            // "transparent" background is replaced by the configured icon colour.
            if (AppConfig.Provider?.Config?.IconColor.HasValue() ?? false)
            {
                if (_iconControls != null && _iconControls.Count > 0)
                {
                    _iconControls.ForEach(c =>
                    {
                        BackCompat(c);
                        if (string.IsNullOrEmpty(c.IconBtn.BgColor) || c.IconBtn.BgColor == "transparent")
                        {
                            c.IconBtn.BgColor = AppConfig.Provider.Config.IconColor;
                        }
                    });
                }
                if (_trayControls != null && _trayControls.Count > 0)
                {
                    _trayControls.ForEach(c =>
                    {
                        BackCompat(c);
                        if (string.IsNullOrEmpty(c.IconBtn.BgColor) || c.IconBtn.BgColor == "transparent")
                        {
                            c.IconBtn.BgColor = AppConfig.Provider.Config.IconColor;
                        }
                    });
                }
            }

            // Only XPath errors from evaluating titles and conditions are caught and reported as a
            // critical error; any other exception propagates to the caller.
            try
            {
                CreateUI();
            }
            catch (NRosa.Xpath.XPathException xex)
            {
                SetCriticalError(xex.Message, xex);
            }
        }

        private void CreateUI()
        {
            CreateIcons();
            CreateTrayIcons();
            CreateTasksIfVisible();
            SetTitleUI();
        }

        private void CreateIcons()
        {
            // The grid shape comes from the total control count, hidden ones included. Examples: 1
            // to 3 icons give 1 row of 3; 4 gives 2 rows of 2; 5 or 6 give 3 rows of 2; 7 to 9
            // give 3 rows of 3; 10 gives ceil(10/3) = 4 rows of 3.
            int maxRows = (int)Math.Ceiling(_iconControls.Count / 3.0);
            MaxIconsPerRow = 3;

            switch (_iconControls.Count)
            {
                case 4:
                    maxRows = 2;
                    MaxIconsPerRow = 2;
                    break;
                case 5:
                case 6:
                    maxRows = 3;
                    MaxIconsPerRow = 2;
                    break;
                case 7:
                case 8:
                case 9:
                    maxRows = 3;
                    break;
            }

            IconRows = new List<List<UIElementConfig>>();
            IconRows.Add(new List<UIElementConfig>());

            foreach (IconBoardDesignControl c in _iconControls)
            {
                BackCompat(c);
                if (CanDisplayButton(c.IconBtn))
                {
                    // A full last row starts a new one; once maxRows rows are full, the remaining
                    // icons are dropped.
                    if (IconRows[IconRows.Count - 1].Count == MaxIconsPerRow)
                    {
                        if (IconRows.Count == maxRows)
                        {
                            return;
                        }
                        IconRows.Add(new List<UIElementConfig>());
                    }

                    UIElementConfig item = new UIElementConfig()
                    {
                        Label_Text = c.IconBtn.GetTitleText(_evalContext),
                        Label_Style = c.IconBtn.Style,
                        BgColor = c.IconBtn.BgColor,
                        Thumb_Icon = c.IconBtn.Icon,
                        Index = _iconControls.IndexOf(c)
                    };

                    // Names in the shared system and screen icon set get the "Screen_" prefix.
                    if (item.Thumb_Icon.In(CommonConstants.SystemAndScreenIcons))
                    {
                        item.Thumb_Icon = "Screen_" + item.Thumb_Icon;
                    }

                    // An explicit badge takes precedence. If it exists but cannot be shown, the
                    // icon gets no badge at all. A draft-count badge is used only when there is no
                    // BadgeBtn.
                    if (c.BadgeBtn != null)
                    {
                        if (CanDisplayButton(c.BadgeBtn))
                        {
                            item.Button = new UIElementConfig()
                            {
                                Label_Text = c.BadgeBtn.GetTitleText(_evalContext),
                                Label_Style = c.BadgeBtn.Style,
                                BgColor = c.BadgeBtn.BgColor
                            };
                        }
                    }
                    else if (AppConfig.Provider.Config.ShowDraftBadges)
                    {
                        ScreenDesignInteraction interaction = c.IconBtn.Interaction;
                        if (interaction != null && interaction.InteractionType == InteractionType.OpenScreen)
                        {
                            // The badge shows how many entries exist for the screen this icon
                            // opens, in white text on the dark text colour.
                            List<FormEntry> drafts = FormEntry.GetForFormKey(interaction.GetOpenKey(), false);
                            if (drafts != null && drafts.Count > 0)
                            {
                                item.Button = new UIElementConfig()
                                {
                                    Label_Text = drafts.Count.ToString(),
                                    Label_Style = new ScreenDesignFontStyle() { Color = "#FFFFFF" },
                                    BgColor = AppConfig.Styles.Color_TextDark
                                };
                            }
                        }
                    }

                    IconRows[IconRows.Count - 1].Add(item);
                }
            }
        }

        private void CreateTrayIcons()
        {
            TrayIcons = new List<UIElementConfig>();
            // Tray icons never get draft-count badges, only their own BadgeBtn.
            if (_trayControls == null) return;

            foreach (IconBoardDesignControl c in _trayControls)
            {
                BackCompat(c);
                if (CanDisplayButton(c.IconBtn))
                {
                    UIElementConfig item = new UIElementConfig()
                    {
                        Label_Text = c.IconBtn.GetTitleText(_evalContext),
                        Label_Style = c.IconBtn.Style,
                        BgColor = c.IconBtn.BgColor,
                        Thumb_Icon = c.IconBtn.Icon,
                        Index = _trayControls.IndexOf(c)
                    };

                    if (item.Thumb_Icon.In(CommonConstants.SystemAndScreenIcons))
                    {
                        item.Thumb_Icon = "Screen_" + item.Thumb_Icon;
                    }
                    if (CanDisplayButton(c.BadgeBtn))
                    {
                        item.Button = new UIElementConfig()
                        {
                            Label_Text = c.BadgeBtn.GetTitleText(_evalContext),
                            Label_Style = c.BadgeBtn.Style,
                            BgColor = c.BadgeBtn.BgColor
                        };
                    }
                    TrayIcons.Add(item);
                }
            }
        }

        /// <summary>
        /// Fills IconBtn from the deprecated title, icon and interaction fields, with a bold medium
        /// dark default style; it does nothing when IconBtn is already set, so repeated calls are
        /// harmless.
        /// </summary>
        private void BackCompat(IconBoardDesignControl ctrl)
        {
            if (ctrl.IconBtn != null) return;
            ctrl.IconBtn = new ScreenDesignButton()
            {
                Title = ctrl.DeprecatedIconTitle,
                Style = new ScreenDesignFontStyle()
                {
                    Color = AppConfig.Styles.Color_TextDark,
                    Size = ScreenDesignFontSize.Medium,
                    Decor = ScreenDesignFontDecor.Bold
                },
                Icon = ctrl.DeprecatedDisplayIcon,
                Interaction = ctrl.DeprecatedInteraction
            };
        }


        public List<List<UIElementConfig>> IconRows { get; set; }

        public int MaxIconsPerRow { get; private set; }

        public DelegateCommand Icons_Command { get; private set; }
        
        public void Icons_Execute(Object parameter)
        {
            // The parameter is expected to be the boxed int Index of a UIElementConfig.
            int idx = (int)parameter;
            RunInteraction(idx, _iconControls);

        }

        public void TrayIcons_Execute(Object parameter)
        {
            int idx = (int)parameter;
            RunInteraction(idx, _trayControls);
        }

        private void RunInteraction(int idx, List<IconBoardDesignControl> controls)
        {
            // Out-of-range indexes are ignored, for example one taken from a list that a later
            // OnResume shrank.
            if (idx < 0 || idx >= controls.Count)
            {
                return;
            }

            IconBoardDesignControl c = controls[idx];

            ScreenDesignButton icon = c.IconBtn;
            if (icon == null)
            {
                return;
            }

            // The board is rebuilt only when the interaction reports a non-empty result.
            RunInteraction(icon, (result) =>
            {
                if (result.HasValue())
                {
                    OnResume();
                }
            });
        }

        private void CreateTasksIfVisible()
        {
            // Reset on every build so the summary hides when the conditions below fail.
            Tasks_Visible = false;

            // The summary appears only on the start screen and when the config does not hide task
            // status.
            if (!IsStartScreen || AppConfig.Provider.Config.HideTaskStatus)
            {
                return;
            }

            var tasks = Task.GetTasks(true);
            var overdue = 0;
            var outstanding = 0;

            if (tasks == null || tasks.Count == 0)
            {
                return;
            }
            else
            {
                Tasks_Visible = true;
            }

            // Counts everything not completed; exactly 1 uses the singular string, and any other
            // count, 0 included, uses the formatted plural.
            outstanding = tasks.Count(t => t.Status != TaskStatus.Completed);
            if (outstanding == 1)
            {
                Tasks_Text = AppStrings.Current.TaskOutstanding;
            }
            else
            {
                Tasks_Text = string.Format(AppStrings.Current.TasksOutstanding, outstanding);
            }

            // Overdue tasks take priority in the detail line; otherwise it shows the due time of
            // the first task in the order GetTasks returns them.
            overdue = tasks.Count(t => t.Status != TaskStatus.Completed && t.IsOverdue);
            if (overdue > 0)
            {
                TasksDetail_Text = string.Format(AppStrings.Current.Overdues, overdue);
                TasksOverdue = true;
            }
            else
            {
                Task first = tasks.First();
                TasksDetail_Text = string.Format(AppStrings.Current.NextDue, first.CompleteByTimeText);
            }
        }

        public string Tasks_Text { get; set; }
        
        public string TasksDetail_Text { get; set; }

        public bool TasksOverdue { get; set; }

        public bool Tasks_Visible { get; set; }

        public DelegateCommand Tasks_Command { get; set; }

        public void Tasks_Execute(Object parameter)
        {
            // The command parameter is ignored; it always opens the tasks view.
            AppConfig.Navigation.Navigate(AppView.Tasks);
        }
    }
}

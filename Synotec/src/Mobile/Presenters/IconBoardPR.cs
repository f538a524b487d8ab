using System;
using System.Collections.Generic;
using System.Linq;

using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.ServiceModel.Screens.ValueDerk;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters
{
    public class IconBoardPR : ScreenPresenterBase<Models.IconBoardScreen, Pages.IconBoardVPage>
    {
        /// <summary>
        /// Icon-grid and tray controls from the latest layout, recreated on every resume; button
        /// Tapped handlers index into these lists.
        /// </summary>
        private List<IconBoardDesignControl> _iconDesigns, _trayDesigns;

        public IconBoardPR() { }

        protected override void InitialiseModel(object[] parameters)
        {
            base.InitialiseModel(parameters);

            // Model is cleared first, so an empty key leaves no model, and later code copes with a
            // null Model.
            Model = null;
            // parameters[0] must be a boxed Guid; a missing or differently typed first parameter
            // throws here.
            var key = (Guid)parameters[0];
            if (key != Guid.Empty)
                Model = Models.Screen.Get<Models.IconBoardScreen>(key);
        }

        protected override void InitialisePage()
        {
            base.InitialisePage();

            var page = Page;

            // VisibleFn is a callback, so the tray's count is read when visibility is evaluated,
            // not now; the tray shows only while it holds buttons.
            page.TrayIcons.VisibleFn = v => page.TrayIcons.Count > 0;

            page.TasksLayout.Tapped = () => AppConfig.Navigation.Navigate(AppView.Tasks);

            // Set here as well as on resume, so the task banner is configured before the first
            // resume.
            SetTasksLayout();
        }

        protected override ScreenDesignControlBase GetNavBarDesign()
        {
            return Model?.Layout?.GetTitleBar();
        }

        protected override void InitialiseNavBar()
        {
            base.InitialiseNavBar();

            var navDesign = GetNavBarDesign();

            if (navDesign != null)
            {
                // The legacy title bar puts the design's left button 0 into the page's LeftBtn1
                // slot and has no second left button; the other branch maps slots one to one.
                // Titles are lambdas, so each read re-evaluates against EvalContext.
                if (UseLegacyTitleBar)
                {
                    if (navDesign.TitleLeftBtn0 != null)
                        Page.NavBar.LeftBtn1.TextFn = v => navDesign.TitleLeftBtn0.GetTitleText(EvalContext);
                    if (navDesign.TitleRightBtn0 != null)
                        Page.NavBar.RightBtn0.TextFn = v => navDesign.TitleRightBtn0.GetTitleText(EvalContext);
                    if (navDesign.TitleRightBtn1 != null)
                        Page.NavBar.RightBtn1.TextFn = v => navDesign.TitleRightBtn1.GetTitleText(EvalContext);
                }
                else
                {
                    if (navDesign.TitleLeftBtn0 != null)
                        Page.NavBar.LeftBtn0.TextFn = v => navDesign.TitleLeftBtn0.GetTitleText(EvalContext);
                    if (navDesign.TitleLeftBtn1 != null)
                        Page.NavBar.LeftBtn1.TextFn = v => navDesign.TitleLeftBtn1.GetTitleText(EvalContext);
                    if (navDesign.TitleRightBtn0 != null)
                        Page.NavBar.RightBtn0.TextFn = v => navDesign.TitleRightBtn0.GetTitleText(EvalContext);
                    if (navDesign.TitleRightBtn1 != null)
                        Page.NavBar.RightBtn1.TextFn = v => navDesign.TitleRightBtn1.GetTitleText(EvalContext);
                }
            }
        }

        protected override bool ReloadInternal(bool callerIsBackground, bool force)
        {
            // When the base reload declines, nothing is rebuilt; otherwise the full resume rebuild
            // runs.
            if (!base.ReloadInternal(callerIsBackground, force)) return false;

            OnResume();

            return true;
        }

        public override void OnResume()
        {
            // SetBusy(false) sits in finally, so an exception cannot leave the page busy. IsReady
            // stays false in that case, because only the end of OnResumeInternal sets it.
            IsReady = false;
            SetBusy(true, VirtualUI.T.Loading);
            try
            {
                base.OnResume();

                OnResumeInternal();
            }
            finally
            {
                SetBusy(false);
            }
        }

        private void OnResumeInternal()
        {
            // Swaps in the newest stored version of the same screen, so layout changes made since
            // loading are shown.
            if (Model != null)
                Model = Models.Screen.GetLatest<Models.IconBoardScreen>(Model.ScreenKey);

            _iconDesigns = new List<IconBoardDesignControl>();
            _trayDesigns = new List<IconBoardDesignControl>();
            if (Model?.Layout != null)
            {
                _iconDesigns = Model.Layout.Controls.Where(w => w.Type == IconBoardControlType.iconItem).ToList();
                _trayDesigns = Model.Layout.Controls.Where(w => w.Type == IconBoardControlType.trayItem).ToList();
            }

            var navDesign = GetNavBarDesign();
            // Auto icons are added when the title bar design is missing, is not an icon-board
            // control, or has AutoIcons set. They follow the layout's own icons in the grid.
            if (!(navDesign is IconBoardDesignControl navDesignAsIcon) || navDesignAsIcon.AutoIcons)
            {
                var modelIcons = Models.Screen.GetAllAsIcons(Model != null ? Model.Id : Guid.Empty);
                _iconDesigns.AddRange(modelIcons);

                var docIcons = Models.DocDefinition.GetAllAsIcons();
                _iconDesigns.AddRange(docIcons);
            }

            // The configured icon colour is applied only when one exists, and only to buttons with
            // an empty or "transparent" background. BackCompat runs first because older controls
            // may have no IconBtn to colour.
            if (AppConfig.Provider?.Config?.IconColor.HasValue() == true)
            {
                if (_iconDesigns != null && _iconDesigns.Count > 0)
                {
                    _iconDesigns.ForEach(c =>
                    {
                        BackCompat(c);
                        if (string.IsNullOrEmpty(c.IconBtn.BgColor) || c.IconBtn.BgColor == "transparent")
                            c.IconBtn.BgColor = VirtualUI.P.Config.IconColor;
                    });
                }
                if (_trayDesigns != null && _trayDesigns.Count > 0)
                {
                    _trayDesigns.ForEach(c =>
                    {
                        BackCompat(c);
                        if (string.IsNullOrEmpty(c.IconBtn.BgColor) || c.IconBtn.BgColor == "transparent")
                            c.IconBtn.BgColor = VirtualUI.P.Config.IconColor;
                    });
                }
            }

            // An XPath error while evaluating titles or visibility is shown as a critical error
            // instead of propagating; IsReady is still set afterwards.
            try
            {
                SetIcons();
                SetTrayIcons();
                SetTasksLayout();
                Page.UpdateUI();
            }
            catch (NRosa.Xpath.XPathException x)
            {
                ShowCriticalError(x.Message, x);
            }

            IsReady = true;
        }

        protected override void SetSyncStatusBanner()
        {
            if (IsStartScreen)
            {
                VPage.NavBar.SyncStatusBanner.Excluded = false;
                VPage.NavBar.SyncMessage.Text = GetSyncStatusMessage();
            }
            else
            {
                VPage.NavBar.SyncStatusBanner.Excluded = true;
            }
        }

        private void SetIcons()
        {
            // Four to six icons use two columns; any other count uses three. For example, 5 icons
            // give rows of 2, 2, 1 and 7 icons give rows of 3, 3, 1.
            MaxIconsPerRow = 3;
            switch (_iconDesigns.Count)
            {
                case 4:
                case 5:
                case 6:
                    MaxIconsPerRow = 2;
                    break;
            }

            Page.Icons.Clear();

            int iconsOnRow = 0;
            foreach (var iconDesign in _iconDesigns)
            {
                BackCompat(iconDesign);

                if (!CanDisplayButton(iconDesign.IconBtn)) continue;

                // Hidden buttons are skipped, but the index comes from the full list, so a tap
                // index still points at the right entry of _iconDesigns.
                var iconIdx = _iconDesigns.IndexOf(iconDesign);
                var iconTitle = iconDesign.IconBtn.GetTitleText(EvalContext);

                // Width is the smaller of 2.5 icon units and the screen width per column minus 20.
                // For example, a phone 360 wide with 3 columns gets min(120, 100) = 100; a
                // tablet's unit is 96, so its cap is 240.
                var vButton = new VBadgeButton()
                {
                    Flex = {
                        WidthFn = () => Math.Min((VirtualUI.D.IsTablet ? 96 : 48) * 2.50f, VirtualUI.D.ScreenWidth/MaxIconsPerRow - 20),
                        Margin = new FlexSpacing(10, 30, 10, 40)
                    },
                    Text = iconTitle,
                    TextAlign = Align.Middle,
                    MaxLines = VirtualUI.D.IsLandscape ? 3 : 5,
                    FontColor = iconDesign.IconBtn.Style.Color,
                    FontStyle = iconDesign.IconBtn.Style.ToVTextStyle(),
                    FontSize = VirtualUI.S.FontSize_S,

                    IconTint = iconDesign.IconBtn.BgColor,
                    Icon = iconDesign.IconBtn.Icon,
                    IconPosition = Position.Top,
                    IconSize = VirtualUI.S.ThumbSize,

                    Index = iconIdx,
                    TappedThrottleTimeoutMsOverride = 1000,
                    Tapped = () => IconTapped(iconIdx)
                };

                if (SharedUtils.In(vButton.Icon, CommonConstants.SystemAndScreenIcons))
                    vButton.Icon = "Screen_" + vButton.Icon;

                // An explicit badge design takes precedence. Without one, and with draft badges
                // enabled, an open-screen icon shows its draft entry count, for example "2" in
                // white on the dark text colour.
                if (iconDesign.BadgeBtn != null)
                {
                    if (CanDisplayButton(iconDesign.BadgeBtn))
                    {
                        vButton.BadgeText = iconDesign.BadgeBtn.GetTitleText(EvalContext);
                        vButton.BadgeFontStyle = iconDesign.BadgeBtn.Style.ToVTextStyle();
                        vButton.BadgeFontColor = iconDesign.BadgeBtn.Style.Color;
                        vButton.BadgeBgColor = iconDesign.BadgeBtn.BgColor;
                    }
                }
                else
                {
                    if (VirtualUI.P.Config.ShowDraftBadges)
                    {
                        var interaction = iconDesign.IconBtn.Interaction;
                        if (interaction?.InteractionType == InteractionType.OpenScreen)
                        {
                            var openKey = interaction.GetOpenKey();
                            var draftEntries = Models.FormEntry.GetForFormKey(openKey, false);
                            if (draftEntries != null && draftEntries.Count > 0)
                            {
                                vButton.BadgeText = draftEntries.Count.ToString();
                                vButton.BadgeFontStyle = FontStyle.Normal;
                                vButton.BadgeFontColor = "#FFFFFF";
                                vButton.BadgeBgColor = VirtualUI.S.Color_TextDark;
                            }
                        }
                    }
                }

                Page.Icons.Add(vButton);

                // After every MaxIconsPerRow visible buttons, a zero-height layout is inserted to
                // break the row; the counter restarts at 0.
                iconsOnRow++;
                if (iconsOnRow >= MaxIconsPerRow)
                {
                    iconsOnRow = 0;
                    Page.Icons.Add(new VLayout()
                    {
                        Flex = { Width = 1, Height = 0 }
                    });
                }
            }
        }

        private void SetTrayIcons()
        {
            // Clearing comes before the null check, so a null list leaves the tray empty.
            Page.TrayIcons.Clear();
            if (_trayDesigns == null) return;

            foreach (var iconDesign in _trayDesigns)
            {
                BackCompat(iconDesign);

                if (!CanDisplayButton(iconDesign.IconBtn)) continue;

                // As in the grid, the index refers to the full tray list, so skipped buttons do
                // not shift later taps.
                var iconIdx = _trayDesigns.IndexOf(iconDesign);
                var iconTitle = iconDesign.IconBtn.GetTitleText(EvalContext);

                var vButton = new VBadgeButton()
                {
                    Flex = new FlexSettings()
                    {
                        Margin = FlexExtensions.LeftRight(5),
                        MinWidthFn = () => VirtualUI.D.ScreenWidth/4,
                    },
                    Text = iconTitle,
                    Size = Size.Small,
                    FontStyle = iconDesign.IconBtn.Style.ToVTextStyle(),
                    IconTint = iconDesign.IconBtn.BgColor,
                    Icon = iconDesign.IconBtn.Icon,
                    IconSize = VirtualUI.S.IconSmall,
                    IconPosition = Position.Top,
                    Index = iconIdx,
                    TappedThrottleTimeoutMsOverride = 1000,
                    Tapped = () => TrayIconTapped(iconIdx)
                };

                if (iconDesign.BadgeBtn != null)
                {
                    if (CanDisplayButton(iconDesign.BadgeBtn))
                    {
                        vButton.BadgeText = iconDesign.BadgeBtn.GetTitleText(EvalContext);
                        vButton.BadgeFontStyle = iconDesign.BadgeBtn.Style.ToVTextStyle();
                        vButton.BadgeFontColor = iconDesign.BadgeBtn.Style.Color;
                        vButton.BadgeBgColor = iconDesign.BadgeBtn.BgColor;
                    }
                }

                Page.TrayIcons.Add(vButton);
            }
        }

        /// <summary>
        /// Older designs get an IconBtn built from their deprecated title, icon and interaction,
        /// with dark, bold, medium text. A control that already has IconBtn is left as is, so
        /// calling this again changes nothing.
        /// </summary>
        private void BackCompat(IconBoardDesignControl ctrl)
        {
            if (ctrl.IconBtn != null) return;

            ctrl.IconBtn = new ScreenDesignButton()
            {
                Title = ctrl.DeprecatedIconTitle,
                Style = new ScreenDesignFontStyle()
                {
                    Color = VirtualUI.S.Color_TextDark,
                    Size = ScreenDesignFontSize.Medium,
                    Decor = ScreenDesignFontDecor.Bold
                },
                Icon = ctrl.DeprecatedDisplayIcon,
                Interaction = ctrl.DeprecatedInteraction
            };
        }

        /// <summary>
        /// Column count set by SetIcons. Each icon's WidthFn reads it when evaluated, so widths
        /// follow its current value.
        /// </summary>
        public int MaxIconsPerRow { get; private set; }

        public void IconTapped(int idx)
        {
            RunInteraction(idx, _iconDesigns);
        }

        public void TrayIconTapped(int idx)
        {
            RunInteraction(idx, _trayDesigns);
        }

        private void RunInteraction(int idx, List<IconBoardDesignControl> controls)
        {
            // Out-of-range indices and controls without IconBtn are ignored. A non-empty result
            // message from the interaction is shown, then the whole board is rebuilt through
            // OnResume.
            if (idx < 0 || idx >= controls.Count ) return;

            var d = controls[idx].IconBtn;
            if (d == null) return;

            RunInteraction(d, result =>
            {
                if (result.HasValue())
                {
                    ShowAlert(result);
                    OnResume();
                }
            });
        }

        private void SetTasksLayout()
        {
            // The banner stays hidden unless this is the start screen, config does not hide task
            // status, and at least one task exists.
            Page.TasksLayout.Visible = false;
            if (!IsStartScreen || VirtualUI.P.Config.HideTaskStatus) return;

            var tasks = Models.Task.GetTasks(true);

            var overdueCount = 0;
            var outstandingCount = 0;
            if (tasks == null || tasks.Count == 0) return;

            Page.TasksLayout.Visible = true;

            // Exactly one outstanding task uses the singular string; any other count, including 0,
            // is formatted into the plural one.
            outstandingCount = tasks.Count(t => t.Status != TaskStatus.Completed);
            if (outstandingCount == 1)
                Page.TasksLayout_Title.Text = VirtualUI.T.TaskOutstanding;
            else
                Page.TasksLayout_Title.Text = string.Format(VirtualUI.T.TasksOutstanding, outstandingCount);

            overdueCount = tasks.Count(t => t.Status != TaskStatus.Completed && t.IsOverdue);
            // Overdue counts only tasks that are not completed. With none overdue, the first task
            // returned by GetTasks supplies the next-due time in a medium-dark colour.
            if (overdueCount > 0)
            {
                Page.TasksLayout_Details.Text = string.Format(VirtualUI.T.Overdues, overdueCount);
                Page.TasksLayout_Details.FontColor = VirtualUI.S.Color_Overdue;
            }
            else
            {
                var task = tasks.First();
                Page.TasksLayout_Details.Text = string.Format(VirtualUI.T.NextDue, task.CompleteByTimeText);
                Page.TasksLayout_Details.FontColor = VirtualUI.S.Color_TextMediumDark;
            }
        }
    }
}

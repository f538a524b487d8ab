/*
 * Base view model for screens built from a design: it holds the title bar buttons, a formula
 * evaluation context and a refresh throttle. SetTitleBar fills up to three buttons from the
 * design, falls back to older button fields, and for the start screen supplies history and
 * settings buttons, then calls SetTitleUI to build them. A button press goes through
 * TitleBtn_Execute to RunInteraction, which lets subclasses change the interaction in
 * PrepareInteraction before navigating. Reload refuses background refreshes that come within ten
 * seconds of the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NRosa.Core.Model.Instance;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Common.Extensions;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Utils;
using NRosa.Core.Support;
using ServiceStack.Text;
using TinyMessenger;

namespace Synotec.Mobile.ViewModels
{
    public class ScreenViewModelBase<T> : ViewModelBase<T>, IScreenViewModel
        where T : Screen, new()
    {
        /// <summary>
        /// Button fields map to title indexes: _titleLeft0 is 0, _titleRight0 is 1, _titleRight1 is
        /// 2, matching TitleBtn_Execute and SetTitleUI.
        /// </summary>
        protected ScreenDesignControlBase _titleBar;
        protected ScreenDesignButton _titleLeft0;
        protected ScreenDesignButton _titleRight0;
        protected ScreenDesignButton _titleRight1;

        protected EvaluationContext _evalContext;
        /// <summary>
        /// Starts at construction time, so a background Reload within ten seconds of creation is
        /// refused.
        /// </summary>
        protected DateTime _lastRefresh = SystemTime.UtcNow;

        public override void Initialise(object[] parameters)
        {
            _evalContext = new EvaluationContext();
        }

        /// <summary>
        /// A background call that is not forced fails if under ten seconds have passed; for
        /// example, 7 seconds after the last refresh it returns false and 12 seconds after it
        /// returns true. Any accepted call restamps the time.
        /// </summary>
        public virtual bool Reload(bool callerIsBackground, bool force)
        {
			if (callerIsBackground && !force)
			{
                var x = (SystemTime.UtcNow - _lastRefresh).TotalSeconds;
				if (x < 10)
				{
                    return false;
                }
			}

            _lastRefresh = SystemTime.UtcNow;

            return true;
        }

        public override void OnResume()
        {
            base.OnResume();

            _lastRefresh = SystemTime.UtcNow;

            // Each resume builds a fresh context, exposing the screen version and its last update
            // in ISO 8601 form to formulas.
            _evalContext = new EvaluationContext();
            if (Model != null)
            {
                _evalContext.BuiltInValues["screenversion"] = Model.VersionNo.ToString();
                _evalContext.BuiltInValues["screendate"] = DateHelper.To8601DateTime(Model.LastUpdated);
            }
        }

        public virtual void SetTitleBar()
        {
			// Start from blank
            _titleLeft0 = _titleRight0 = _titleRight1 = null;

			// Without a title bar the provider's name is the title and no buttons are added except
			// the start-screen defaults.
			Title = _titleBar != null
                ? _titleBar.Title.GetDefaultText()
                : AppConfig.Provider.Name;

            if (_titleBar != null)
            {
                // ------ Title Bar Buttons: [0] is for Left, [1], [2] are for Right ------
                // Built-in icon names get the "Screen_" prefix so they resolve to the screen icon set.
                _titleLeft0 = _titleBar.TitleLeftBtn0;
                if (_titleLeft0 != null && _titleLeft0.Icon.In(CommonConstants.SystemAndScreenIcons))
                    _titleLeft0.Icon = "Screen_" + _titleLeft0.Icon;

                _titleRight0 = _titleBar.TitleRightBtn0;
                if (_titleRight0 != null && _titleRight0.Icon.In(CommonConstants.SystemAndScreenIcons))
                    _titleRight0.Icon = "Screen_" + _titleRight0.Icon;

                _titleRight1 = _titleBar.TitleRightBtn1;
                if (_titleRight1 != null && _titleRight1.Icon.In(CommonConstants.SystemAndScreenIcons))
                    _titleRight1.Icon = "Screen_" + _titleRight1.Icon;
            }

            // If we don't have anything at all from the screen design right now, add the deprecated TitleBtns
            if (_titleBar != null && _titleLeft0 == null && _titleRight0 == null && _titleRight1 == null)
            {
                // We don't have any new title buttons defined, so fall back to the old title buttons
                if (_titleBar.DeprecatedTitleBtnText0 != null && !string.IsNullOrEmpty(_titleBar.DeprecatedTitleBtnText0.GetDefaultText()))
                    _titleRight0 = new ScreenDesignButton { Title = _titleBar.DeprecatedTitleBtnText0, Style = _titleBar.DeprecatedTitleBtnStyle0, Interaction = _titleBar.DeprecatedTitleInteraction0, BgColor = _titleBar.DeprecatedTitleBtnColor0 };
                if (_titleBar.DeprecatedTitleBtnText1 != null && !string.IsNullOrEmpty(_titleBar.DeprecatedTitleBtnText1.GetDefaultText()))
                    _titleRight1 = new ScreenDesignButton { Title = _titleBar.DeprecatedTitleBtnText1, Style = _titleBar.DeprecatedTitleBtnStyle1, Interaction = _titleBar.DeprecatedTitleInteraction1, BgColor = _titleBar.DeprecatedTitleBtnColor1 };
            }

            // If we're viewing the start screen, do not have any buttons (at all), add the start screen btns
            if (IsStartScreen && _titleLeft0 == null && _titleRight0 == null && _titleRight1 == null)
            {
                // Title Left Btn :: System icon for entry history
                _titleLeft0 = new ScreenDesignButton
                {
                    Icon = SystemIcon.History.ToString(),
                    Interaction = new ScreenDesignInteraction
                    {
                        InteractionType = InteractionType.OpenScreen,
                        InteractScreen = CommonConstants.SCREEN_ENTRY_HISTORY.ToString()
                    },
                    Visibility = "DSCOUNT('" + AppDataSource.ENTRY_HISTORY + "') > 0"   // Default visibility: Not if empty at all
                };

                // Title Right Btn :: System icon for settings
                _titleRight0 = new ScreenDesignButton
                {
                    Icon = SystemIcon.Settings.ToString(),
                    Interaction = new ScreenDesignInteraction
                    {
                        InteractionType = InteractionType.OpenScreen,
                        InteractScreen = CommonConstants.SCREEN_SETTINGS.ToString()
                    },
                };
            }

            SetTitleUI();
        }

        /// <summary>
        /// Guid.Empty when no model is set, which IsStartScreen also treats as the start screen.
        /// </summary>
        public Guid ScreenKey
        {
            get
            {
                if (Model == null)
                    return Guid.Empty;

                return Model.ScreenKey;
            }
        }

        /// <summary>
        /// Indicates this screen is the Start Screen.
        /// </summary>
        public bool IsStartScreen
        {
            get { return (ScreenKey == Guid.Empty || AppConfig.User.StartScreenKey == ScreenKey); }
        }

        /// <summary>
        /// Should always be visible if this is screen is Start Screen.
        /// </summary>
        public virtual bool TitleLogoEnabled
        {
            get { return IsStartScreen; }
        }

        /// <summary>
        /// Indexes outside 0 to 2, or an unset button, do nothing. The screen title is passed as
        /// the navigation title.
        /// </summary>
        public override void TitleBtn_Execute(int btnIndex)
        {
            if (btnIndex < 0 || btnIndex > 2)
                return;

			var l = new Dictionary<int, ScreenDesignButton>()
			{
				{ 0, _titleLeft0 },
				{ 1, _titleRight0 },
				{ 2, _titleRight1 }
			};

			var btn = l[btnIndex];
            if (btn == null)
                return;

			RunInteraction(btn.Interaction, btn.Interaction != null ? btn.Interaction.InteractValue : null, Title);
        }

        /// <summary>
        /// btn.Interaction must be set, because InteractValue is read before the other overload
        /// checks for null.
        /// </summary>
        protected void RunInteraction(ScreenDesignButton btn, Action<string> result = null)
        {
            RunInteraction(btn.Interaction, btn.Interaction.InteractValue, btn.GetTitleText(_evalContext), result);
        }

        /// <summary>
        /// With no interaction, or type None, it only reports null to the callback. Without a
        /// callback, any non-empty navigation result is shown as an alert.
        /// </summary>
        protected void RunInteraction(ScreenDesignInteraction interaction, string value, string title, Action<string> result = null)
        {
            if (interaction == null || interaction.InteractionType == InteractionType.None)
            {
                if (result != null)
                    result(null);
                return;
            }

            var interactionInst = PrepareInteraction(interaction, value);

            if (result != null)
            {
                AppConfig.Navigation.NavigateInteractionAsync(interactionInst, title, result);
            }
            else
            {
                AppConfig.Navigation.NavigateInteractionAsync(interactionInst, title, r =>
                {
                    if (r.HasValue())
                        SetAlert(r);
                });
            }
        }

        /// <summary>
        /// Copies the type and target screen, using the given value; overrides can rewrite the
        /// value first.
        /// </summary>
        protected virtual ScreenDesignInteraction PrepareInteraction(ScreenDesignInteraction interaction, string value)
        {
            var interactionInst = new ScreenDesignInteraction
            {
                InteractionType = interaction.InteractionType,
                InteractScreen = interaction.InteractScreen,
                InteractValue = value
            };

            return interactionInst;
        }

        /// <summary>
        /// On the start screen the back button is removed. A button is built only if
        /// CanDisplayButton passes, and each is given its title index.
        /// </summary>
        protected override void SetTitleUI()
        {
            base.SetTitleUI();

            if (IsStartScreen)
            {
                // Do not display a Back btn if we're at the Start Screen
                TitleBackBtn = null;
            }

            if (CanDisplayButton(_titleLeft0))
                TitleLeftBtn0 = _titleLeft0.ToUIElement(ScreenDesignFieldSize.Small, 0);

            if (CanDisplayButton(_titleRight0))
                TitleRightBtn0 = _titleRight0.ToUIElement(ScreenDesignFieldSize.Small, 1);

            if (CanDisplayButton(_titleRight1))
                TitleRightBtn1 = _titleRight1.ToUIElement(ScreenDesignFieldSize.Small, 2);
        }

        /// <summary>
        /// A missing or empty formula counts as true, so buttons without a visibility rule are
        /// shown.
        /// </summary>
        protected virtual bool EvalBoolean(string formula)
        {
            if (string.IsNullOrEmpty(formula))
                return true;

            return FormulaUtils.EvalExpressionBool(_evalContext, formula, true, null);
        }

        /// <summary>
        /// A button is shown only if it exists, its visibility formula is true and IsDisplayable
        /// allows it.
        /// </summary>
        protected bool CanDisplayButton(ScreenDesignButton btn)
        {
            return btn != null && EvalBoolean(btn.Visibility) && btn.IsDisplayable();
        }
    }
}
